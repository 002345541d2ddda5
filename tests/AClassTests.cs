using System;
using System.Runtime.InteropServices;
using ANamespace;
using Xunit;

namespace ANamespace.Tests
{
	/// <summary>
	/// The jobs of AClass on the stand-in reader and card of stubs/. One class, so the tests run
	/// one at a time on the one card; each prepares what it reads.
	/// </summary>
	public class AClassTests
	{
		private const string ATR = "3B0401020304";

		[DllImport("libc")]
		private static extern int setenv(string name, string value, int overwrite);

		[DllImport("libc")]
		private static extern int unsetenv(string name);

		[Fact]
		public void SName_AbreYSueltaElContexto()
		{
			Assert.Equal("Contexto OK", new AClass().SName());
		}

		[Fact]
		public void IdentificarTarjeta_DaElATREnHex()
		{
			Assert.Equal(ATR, new AClass().identificarTarjeta());
		}

		[Fact]
		public void DarFormato_LuegoEscribirYLeer_DevuelveLoEscrito()
		{
			IHSCard tarjeta = new AClass();
			Assert.Equal("OK", tarjeta.DarFormatoenTarjeta());

			// 32 characters fill the record of CC 33, so nothing of the status word follows them
			string lleno = "ABCDEFGHIJKLMNOPQRSTUVWXYZ012345";
			Assert.Equal("OK", tarjeta.escribirenTarjeta(lleno));
			Assert.Equal(lleno, tarjeta.LeerEnTarjeta());

			Assert.Equal("OK", tarjeta.escribirenTarjeta("hola tarjeta"));
			Assert.Equal("hola tarjeta", tarjeta.LeerEnTarjeta());
		}

		[Fact]
		public void SesionPasoAPaso_EscribeYLeeEnUnaTransaccion()
		{
			IHSCard tarjeta = new AClass();
			Assert.Equal("OK", tarjeta.DarFormatoenTarjeta());

			Assert.True(tarjeta.establecerContexto());
			Assert.Equal("Lectora Sustituta 0", tarjeta.listarLectoras());
			Assert.True(tarjeta.conectar());
			Assert.True(tarjeta.comenzarTransaccion());
			Assert.True(tarjeta.escribirDatos("paso a paso"));
			Assert.Equal("paso a paso", tarjeta.LeerDatos());
			Assert.Equal(ATR, tarjeta.leerATR());
			Assert.True(tarjeta.terminarTransaccion());
			Assert.True(tarjeta.desconectar());
			Assert.True(tarjeta.soltarContexto());
		}

		[Fact]
		public void EscribirLog_DejaLaLineaEnElArchivoDelDia()
		{
			string linea = "linea de prueba " + Guid.NewGuid();
			new AClass().EscribirLog(linea);

			string archivo = "C:\\Usuario\\Pr\\Proyecto\\DLL lectora\\lectoradll\\Log\\logfile" + DateTime.Today.ToString("yyyy-MM-dd") + ".txt";
			Assert.Contains(linea, System.IO.File.ReadAllText(archivo));
		}

		[Fact]
		public void EscribirNull_DaErrorYDeshaceLosPasos()
		{
			IHSCard tarjeta = new AClass();
			Assert.Equal("OK", tarjeta.DarFormatoenTarjeta());
			Assert.Equal("OK", tarjeta.escribirenTarjeta("antes"));

			Assert.Equal("ERROR en escribirDatos(DatosToW)", tarjeta.escribirenTarjeta(null));

			Assert.Equal("antes", tarjeta.LeerEnTarjeta());
		}

		[Theory]
		[InlineData("STANDIN_CARD", "ERROR en conectar()")]
		[InlineData("STANDIN_READER", "ERROR en listarLectoras()")]
		public void SinTarjetaOSinLectora_IdentificarTarjetaDaElError(string variable, string error)
		{
			setenv(variable, "absent", 1);
			try
			{
				Assert.Equal(error, new AClass().identificarTarjeta());
			}
			finally
			{
				unsetenv(variable);
			}
			Assert.Equal(ATR, new AClass().identificarTarjeta());
		}

		[Fact]
		public void Conectar_SinListarLectoras_Falla()
		{
			IHSCard tarjeta = new AClass();
			Assert.True(tarjeta.establecerContexto());
			Assert.False(tarjeta.conectar());
			Assert.True(tarjeta.soltarContexto());
		}
	}
}

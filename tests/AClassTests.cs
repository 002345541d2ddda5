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

			// An ATR of 32 bytes fills the buffer that leerATR and escribirDatos hand SCardStatus
			string atrLargo = "3B" + new string('7', 62);
			setenv("STANDIN_ATR", atrLargo, 1);
			try
			{
				IHSCard tarjeta = new AClass();
				Assert.Equal(atrLargo, tarjeta.identificarTarjeta());
				Assert.Equal("OK", tarjeta.DarFormatoenTarjeta());
				Assert.Equal("OK", tarjeta.escribirenTarjeta("atr largo"));
			}
			finally
			{
				unsetenv("STANDIN_ATR");
			}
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

		[Theory]
		[InlineData(null)]
		// 33 characters, one more than the record of CC 33 holds
		[InlineData("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456")]
		public void EscribirNullOMasLargoQueElRegistro_DaErrorYDeshaceLosPasos(string texto)
		{
			IHSCard tarjeta = new AClass();
			Assert.Equal("OK", tarjeta.DarFormatoenTarjeta());
			Assert.Equal("OK", tarjeta.escribirenTarjeta("antes"));

			Assert.Equal("ERROR en escribirDatos(DatosToW)", tarjeta.escribirenTarjeta(texto));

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
		public void TarjetaEnBlanco_EscribirYLeerDanError()
		{
			// The card answers 6A 82 to the select of CC 33, which a blank card does not have
			setenv("STANDIN_CARD", "blank", 1);
			try
			{
				IHSCard tarjeta = new AClass();
				Assert.Equal("ERROR en escribirDatos(DatosToW)", tarjeta.escribirenTarjeta("sin formato"));
				Assert.Equal("ERROR en escribirDatos(DatosToW)", tarjeta.LeerEnTarjeta());
			}
			finally
			{
				unsetenv("STANDIN_CARD");
			}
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

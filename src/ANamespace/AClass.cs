/*
 * Drives a PC/SC smart-card reader through the ModWinsCard wrapper to read a card's ATR, write or
 * read one text record, and lay out the card's files. Each public operation (identificarTarjeta,
 * escribirenTarjeta, LeerEnTarjeta, DarFormatoenTarjeta) runs the same eight steps: open a
 * context, list readers, connect, begin a transaction, do the work, end the transaction,
 * disconnect, and release the context. When a step fails, the operation undoes what it had opened
 * in reverse order and returns an error text instead of throwing. The card work is made of APDUs:
 * SelectFile, readRecord, writeRecord and SubmitIC fill the shared apdu record, and
 * PerformTransmitAPDU sends it and leaves the outcome in retcode, which the caller checks after
 * each command. Handles, the reader name, the negotiated protocol and the buffers are instance
 * fields shared by every call, so calls on one instance must not overlap.
 */
using System;
using System.Runtime.InteropServices;


namespace ANamespace
{
	/// <summary>
	/// AutoDual exposes the public methods to COM clients through a dual interface, so the string
	/// and bool results below are what those clients receive.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class AClass : IHSCard
	{
		public ModWinsCard.SCARD_IO_REQUEST ioRequest = new ModWinsCard.SCARD_IO_REQUEST();
		/// <summary>
		/// 262 bytes hold the 5-byte header plus up to 255 data bytes (bP3 is a byte) when sending,
		/// and up to 255 data bytes plus the 2-byte status word when receiving.
		/// </summary>
		private byte[] SendBuff = new byte[262];
		private byte[] RecvBuff = new byte[262];
		/// <summary>
		/// The staging buffer for record data; escribirDatos takes no more text than the record
		/// holds.
		/// </summary>
		private byte[] tmpArray = new byte[56];
		/// <summary>
		/// Shared data buffer. SelectFile, readRecord and SubmitIC assign it to apdu.Data, so
		/// command data and received data pass through the same array.
		/// </summary>
		private byte[] array = new byte[256];
		/// <summary>
		/// One command record is reused for every APDU, and each builder overwrites its header
		/// fields before sending.
		/// </summary>
		private ModWinsCard.APDURec apdu = new ModWinsCard.APDURec();

		// Issuer code of the card
		private static readonly byte[] IssuerCode = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Reader name stored by listarLectoras and used by conectar and by both SCardStatus calls.
		/// </summary>
		private string _strLectora;
		/// <summary>
		/// Set by conectar to the negotiated protocol, and passed again by reference to
		/// SCardStatus, which can overwrite it.
		/// </summary>
		private int Protocol;
		/// <summary>
		/// Context and card handles. Every public operation opens them again and closes them before
		/// it returns on its normal path.
		/// </summary>
		private int hContext = 0;
		private int hCard = 0;
		private int ReaderCount;
		/// <summary>
		/// Result of the PC/SC lifecycle calls and of SCardStatus; the bool and "ERROR" helpers
		/// test this field.
		/// </summary>
		private int retCode;
		private int ActiveProtocol;
		/// <summary>
		/// Result of the last APDU, either a PC/SC error or a card status word folded in by
		/// PerformTransmitAPDU; card-level steps test this field, not retCode.
		/// </summary>
		private int retcode;
		private string sReaderList, sReaderGroup, tmpStr;
		/// <summary>
		/// indx is a shared loop counter used by PerformTransmitAPDU; escribirDatos and LeerDatos
		/// declare their own local indx.
		/// </summary>
		private int SendLen, RecvLen, indx;
		private int SendBuffLen, RecvBuffLen;
		/// <summary>
		/// Set by escribirDatos and LeerDatos from FileForRecord: file ID high and low bytes and
		/// record length.
		/// </summary>
		private byte HiAddr, LoAddr, dataLen;
		private int Aprotocol;
		private int i;
		private string sTemp;

		
		/// <summary>
		/// Only checks that a PC/SC context can be opened and released; no reader or card is
		/// touched. Returns one of three fixed texts.
		/// </summary>
		public string SName(){
			if (establecerContexto())
			{
				if (soltarContexto())
				{
					return "Contexto OK";
				}
				else
				{
					return "Soltar NOK";
				}
			}
			else
			{
				return "Contexto NOK";
			}		
		}


		/// <summary>
		/// Returns the ATR as uppercase hex on success, or an "ERROR ..." text that names the
		/// failing step; callers tell the two apart by content. A "GRAVE" result means one of the
		/// undo calls also failed, and the undo steps after it were skipped, so handles may stay
		/// open.
		/// </summary>
		public string identificarTarjeta()
		{
			string strATR = "";
			//PASO 1
			if(!establecerContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en establecerContexto()";
			}
			//PASO 2
			if(listarLectoras()=="ERROR"){
				// listarLectoras failed after the context was opened, so only the context has to
				// be released.
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en listarLectoras()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en listarLectoras()";
			}

			//PASO 3
			if(!conectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en conectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en conectar()";
			}
			//PASO 4
			if(!comenzarTransaccion()){
				// Connected but no transaction yet: disconnect first, then release the context.
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en comenzarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en comenzarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en comenzarTransaccion()";
			}
			//PASO 5
			strATR = leerATR();
			// leerATR returns the literal "ERROR" on failure, so that string is the failure marker
			// compared here.
			if(strATR=="ERROR"){
				// The transaction is open at this point, so all three undo steps run in order: end
				// the transaction, disconnect, release.
				if(!terminarTransaccion()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en leerATR()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en leerATR()";
				}
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en leerATR()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en leerATR()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en leerATR()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 3 en leerATR()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en leerATR()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en leerATR()";
			}

			//PASO 6
			if(!terminarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en terminarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en terminarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en terminarTransaccion()";
			}

			//PASO 7
			if(!desconectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en desconectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en desconectar()";
			}

			//PASO 8
			if(!soltarContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto() ", CLoggerNamespace.CLogger.COMM );
				return "ERROR en soltarContexto()";
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Identificar Tarjeta: IDENTIFIQUE ATR ", CLoggerNamespace.CLogger.COMM );
			
			// strATR is returned only after every teardown step has succeeded.
			return strATR;			
		}


		/// <summary>
		/// Same eight-step frame as identificarTarjeta, with escribirDatos as step 5; returns "OK"
		/// or the error text of the failing step. The text may be at most 32 characters, and
		/// characters outside ASCII are written as 0x3F ('?').
		/// </summary>
		public string escribirenTarjeta(string strDatosToW)
		{
			//PASO 1
			if(!establecerContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM );
				return "ERROR en establecerContexto()";
			}
			//PASO 2
			if(listarLectoras()=="ERROR"){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en listarLectoras()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en listarLectoras()";
			}

			//PASO 3
			if(!conectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en conectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en conectar()";
			}
			//PASO 4
			if(!comenzarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en comenzarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en comenzarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en comenzarTransaccion()";
			}

			//PASO 5
			if(!escribirDatos(strDatosToW)){
				if(!terminarTransaccion()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en escribirDatos(DatosToW)";
				}
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en escribirDatos(DatosToW)";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 3 en escribirDatos(DatosToW)";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
				return "ERROR en escribirDatos(DatosToW)";
			}

			//PASO 6
			if(!terminarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en terminarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en terminarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en terminarTransaccion()";
			}

			//PASO 7
			if(!desconectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en desconectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en desconectar()";
			}

			//PASO 8
			if(!soltarContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en soltarContexto()";
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Escritura correcta", CLoggerNamespace.CLogger.COMM );
			return "OK";
		}

		
		/// <summary>
		/// Returns the text of the record that escribirenTarjeta writes, or an error text. A record
		/// whose first byte is zero gives an empty string, not an error.
		/// </summary>
		public string LeerEnTarjeta()
		{
			string strDatosLeidosTarjeta;
			
			//PASO 1
			if(!establecerContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM );
				return "ERROR en establecerContexto()";
			}
			//PASO 2
			if(listarLectoras()=="ERROR"){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en listarLectoras()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en listarLectoras()";
			}

			//PASO 3
			if(!conectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en conectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en conectar()";
			}
			//PASO 4
			if(!comenzarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en comenzarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en comenzarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en comenzarTransaccion()";
			}

			//PASO 5
			strDatosLeidosTarjeta = LeerDatos();
			// LeerDatos marks failure with the literal "ERROR", so a stored text equal to "ERROR"
			// would also take this branch.
			if(strDatosLeidosTarjeta == "ERROR"){
				if(!terminarTransaccion()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en strDatosLeidosTarjeta";
				}
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en strDatosLeidosTarjeta";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 3 en strDatosLeidosTarjeta";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
				return "ERROR en escribirDatos(DatosToW)";
			}

			//PASO 6
			if(!terminarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en terminarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en terminarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en terminarTransaccion()";
			}

			//PASO 7
			if(!desconectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en desconectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en desconectar()";
			}

			//PASO 8
			if(!soltarContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en soltarContexto()";
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Lectura correcta", CLoggerNamespace.CLogger.COMM );
			return strDatosLeidosTarjeta;
		}
		
		/// <summary>
		/// Runs DarFormato inside the same eight-step frame and returns "OK" when the layout and
		/// all teardown steps succeed.
		/// </summary>
		public string DarFormatoenTarjeta()
		{			
			//PASO 1
			if(!establecerContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM );
				return "ERROR en establecerContexto()";
			}
			//PASO 2
			if(listarLectoras()=="ERROR"){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en listarLectoras()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en listarLectoras()";
			}

			//PASO 3
			if(!conectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en conectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en conectar()";
			}
			//PASO 4
			if(!comenzarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en comenzarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en comenzarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en comenzarTransaccion()";
			}

			//PASO 5
			if(!DarFormato()){
				if(!terminarTransaccion()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en strDatosLeidosTarjeta";
				}
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en strDatosLeidosTarjeta";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 3 en strDatosLeidosTarjeta";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM );
				return "ERROR en escribirDatos(DatosToW)";
			}

			//PASO 6
			if(!terminarTransaccion()){
				if(!desconectar()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 1 en terminarTransaccion()";
				}
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE 2 en terminarTransaccion()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en terminarTransaccion()";
			}

			//PASO 7
			if(!desconectar()){
				if(!soltarContexto()){
					ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM );
					return "ERROR GRAVE en desconectar()";
				}
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en desconectar()";
			}

			//PASO 8
			if(!soltarContexto()){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM );
				return "ERROR en soltarContexto()";
			}
			
			ANamespace.CLoggerNamespace.CLogger.Append("Lectura correcta", CLoggerNamespace.CLogger.COMM );
			return "OK";
		}
		
		/// <summary>
		/// Writes strDatosToW as record 0 of file CC 33. hCard must already be connected and in a
		/// transaction, as escribirenTarjeta arranges. Example: "AB" fills tmpArray with 41 42
		/// followed by 30 zeros, and those 32 bytes are sent.
		/// </summary>
		public bool escribirDatos(string strDatosToW)
		{
			int FileForRecord = 3;
			int State, nBytes;
			int indx;
			int ReaderLen; 
			ANamespace.CLoggerNamespace.CLogger.Append("ERROR: strDatosToW: " + strDatosToW, CLoggerNamespace.CLogger.COMM );

			if(strDatosToW==null){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: strDatosToW NULL", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			// FileForRecord is fixed at 3, so only the third branch runs: file CC 33 with a
			// 32-byte record.
			if(FileForRecord == 1){
				HiAddr = 0xAA;
				LoAddr = 0x11;
				dataLen = 0x0A;
			}
			if(FileForRecord == 2){
				HiAddr = 0xBB;
				LoAddr = 0x22;
				dataLen = 0x10;			
			}
			if(FileForRecord ==3){
				HiAddr = 0xCC;
				LoAddr = 0x33;
				dataLen = 0x20;	
			}

			// Text longer than the record would be cut short.
			if(strDatosToW.Length > dataLen){
				return false;
			}

			// A failed select would leave the write to the file selected before.
			SelectFile(HiAddr, LoAddr);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				return false;
			}
			// Clearing first pads a short text with zero bytes up to dataLen, and LeerDatos stops
			// reading at the first zero.
			Array.Clear(tmpArray, 0, tmpArray.Length);

			for (indx = 0;indx<strDatosToW.Length;indx++){
				// Each character becomes one ASCII byte.
				tmpArray[indx] = (byte)Asc(strDatosToW.Substring(indx, 1));
			}

			// With caseType 1, writeRecord sends the same update command twice, and retcode holds
			// the result of the second send.
			writeRecord(1, 0, dataLen, dataLen, ref tmpArray);
	        if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				return false;
			}
	            
			ANamespace.CLoggerNamespace.CLogger.Append("Datos leidos estan siendo grabados en la tarjeta.", CLoggerNamespace.CLogger.COMM );
			// nBytes gives SCardStatus the 32 bytes of room that atrBuf holds.
			byte[] atrBuf = new byte[32];
			nBytes = 32;
			ReaderLen = 0;
			State = 0;

			// Status query after the write; if it fails, the method returns false even though the
			// write command already succeeded.
			retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref ReaderLen, ref State, ref Protocol, ref atrBuf[0], ref nBytes);

			if (retCode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}
			
			tmpStr = "";
			
			// nBytes now holds the ATR length that SCardStatus reported, and the hex string is
			// left in tmpStr.
			for (indx = 0;indx<nBytes;indx++){

				tmpStr = tmpStr + string.Format("{0:x2}", atrBuf[indx]).ToUpper();
				
			}
			return true;	
		}

		/// <summary>
		/// Builds an update-record command (CLA 80, INS D2) for record RecNo with P3 = DataLen, and
		/// copies maxLen bytes of ApduIn into apdu.Data. PerformTransmitAPDU sends P3 bytes, so a
		/// maxLen below DataLen would send stale bytes; every call here passes equal values.
		/// apdu.Data is not reassigned here, so it is whatever buffer the preceding SelectFile set.
		/// </summary>
		private void writeRecord(int caseType, byte RecNo, byte maxLen, byte DataLen, ref byte[] ApduIn)
		{
			// For caseType 1 the command is sent here, and then again by the unconditional block
			// below.
			if (caseType == 1){
				apdu.bCLA = 0x80;
				apdu.bINS = 0xD2;
				apdu.bP1 = RecNo;
				apdu.bP2 = 0x00;
				apdu.bP3 = maxLen;
				apdu.IsSend = true;

				for (i = 0; i < maxLen; i++){
					apdu.Data[i] = ApduIn[i];
				}
				PerformTransmitAPDU(ref apdu);
				
			}

			apdu.bCLA = 0x80;
			apdu.bINS = 0xD2;
			apdu.bP1 = RecNo; 
			apdu.bP2 = 0x00;
			apdu.bP3 = DataLen;
			apdu.IsSend = true;
			
			for (i = 0; i < maxLen; i++){
				apdu.Data[i] = ApduIn[i]; 
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Write to FF02", CLoggerNamespace.CLogger.COMM );
			
			PerformTransmitAPDU(ref apdu);
			
		}
			 
		/// <summary>
		/// Serialises apdu into SendBuff as a 5-byte header plus, for a send, bP3 data bytes,
		/// transmits it on hCard and sets retcode. Example: SelectFile has bP3 = 2, so 7 bytes go
		/// out and 2 are expected back; a 32-byte readRecord sends 5 and expects 34.
		/// </summary>
		private void PerformTransmitAPDU(ref ModWinsCard.APDURec apdu)
		{
			SendBuff[0] = apdu.bCLA;
			SendBuff[1] = apdu.bINS;
			SendBuff[2] = apdu.bP1;
			SendBuff[3] = apdu.bP2;
			SendBuff[4] = apdu.bP3;
		
			ModWinsCard.SCARD_IO_REQUEST pioSendRequest;
			ModWinsCard.SCARD_IO_REQUEST pioRecvRequest;
			   

			// A send expects only the 2-byte status word back; a receive expects bP3 data bytes
			// plus the status word.
			if (apdu.IsSend){
				for (indx = 0; indx < apdu.bP3; indx++){
					SendBuff[5 + indx] = apdu.Data[indx];
				}
				SendBuffLen = 5 + apdu.bP3;
				RecvBuffLen = 2;
			}
			else{
				SendBuffLen = 5;
				RecvBuffLen = 2 + apdu.bP3;
			}

		

			// Protocol is the protocol negotiated in conectar.
			pioSendRequest.dwProtocol = Protocol;
			pioSendRequest.cbPciLength = 8;
			
		
			pioRecvRequest.dwProtocol = Protocol;
			pioRecvRequest.cbPciLength = 8;

			// RecvBuffLen goes in as the expected size and comes back as the number of bytes
			// received, so the status word is read from the last two received positions.
			retcode = ModWinsCard.SCardTransmit(hCard, ref pioSendRequest, ref SendBuff[0], SendBuffLen, ref pioSendRequest, ref RecvBuff[0], ref RecvBuffLen);
		
			// A status word other than 90 00 is the card rejecting the command; retcode then holds it.
			if (retcode == ModWinsCard.SCARD_S_SUCCESS && (RecvBuff[RecvBuffLen - 2] != 0x90 || RecvBuff[RecvBuffLen - 1] != 0x00)){
				// Example: status 6A 82 becomes retcode 0x6A82, which is nonzero and so fails
				// every caller's SCARD_S_SUCCESS check.
				retcode = RecvBuff[RecvBuffLen - 2] << 8 | RecvBuff[RecvBuffLen - 1];
			}
		
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR: SCardTransmit Error!", CLoggerNamespace.CLogger.COMM );
			}
			else{
				ANamespace.CLoggerNamespace.CLogger.Append("SCardTransmit OK...", CLoggerNamespace.CLogger.COMM );
			}
			
			// Logs both buffers as spaced hex; selecting CC 33, for example, logs " 80 A4 00 00 02
			// CC 33".
			sTemp = "";
			for (indx = 0;indx<SendBuffLen;indx++){
				sTemp = sTemp + " " + string.Format("{0:X2}", SendBuff[indx]);
			}
			ANamespace.CLoggerNamespace.CLogger.Append("Send Buffer: " + sTemp, CLoggerNamespace.CLogger.COMM);

			sTemp = "";
			for (indx = 0; indx < RecvBuffLen; indx++){
				sTemp = sTemp + " " + string.Format("{0:X2}", RecvBuff[indx]);
			}
			ANamespace.CLoggerNamespace.CLogger.Append("Receive Buffer: " + sTemp, CLoggerNamespace.CLogger.COMM);
			
			// On a receive, the data and the status word are copied into apdu.Data; LeerDatos
			// reads RecvBuff directly instead.
			if (!apdu.IsSend){
				for (indx = 0; indx < apdu.bP3 + 2; indx++){
					apdu.Data[indx] = RecvBuff[indx];
				}
			}
		}

		/// <summary>
		/// Selects a file by its two-byte ID (INS A4, P3 = 2) and points apdu.Data at the shared
		/// array; later record commands act on this file. The result is left in retcode.
		/// </summary>
		private void SelectFile(byte HiAddr, byte LoAddr){
			
			apdu.Data = array;
			apdu.bCLA = 0x80;
			apdu.bINS = 0xA4;
			apdu.bP1 = 0x00;
			apdu.bP2 = 0x00;
			apdu.bP3 = 2;
			apdu.Data[0] = HiAddr;
			apdu.Data[1] = LoAddr;
			apdu.IsSend = true;

			PerformTransmitAPDU(ref apdu);

		}

		/// <summary>
		/// Returns the ASCII byte of a single character; characters outside ASCII come out as 0x3F
		/// ('?') under ASCIIEncoding's default replacement. Any string that is not exactly one
		/// character long is logged and throws.
		/// </summary>
		private int Asc(string character)
		{
			if(character.Length == 1)
			{   
				System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
				return asciiEncoding.GetBytes(character)[0];
			}
			else
			{
				ANamespace.CLoggerNamespace.CLogger.Append("Asc(...): Character is not valid.", CLoggerNamespace.CLogger.COMM );
				throw new System.Exception("Character is not valid.");
			}
		}


		/// <summary>
		/// Selects the file that escribirDatos writes (CC 33, 32 bytes) and reads record 0. Returns
		/// the text up to the first zero byte, or the literal "ERROR" when either command fails.
		/// Example: a record 41 42 00 ... gives "AB".
		/// </summary>
		public string LeerDatos()
		{
			int FileForRecord = 3, indx;

			if(FileForRecord == 1){
				HiAddr = 0xAA;
				LoAddr = 0x11;
				dataLen = 0x0A;
			}
			if(FileForRecord ==2){
				HiAddr = 0xBB;
				LoAddr = 0x22;
				dataLen = 0x10;		
			}
			if(FileForRecord == 3){
				HiAddr = 0xCC;
				LoAddr = 0x33;
				dataLen = 0x20;		
			}

			SelectFile(HiAddr, LoAddr);

			
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				return "ERROR";
			}
			
			// IsSend is false here, so 32 data bytes plus 2 status bytes are expected back in
			// RecvBuff.
			readRecord(0, dataLen);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				return "ERROR";
			}

			tmpStr = "";
			indx = 0;

			// Bytes are read until the first zero or the end of the record, before the status word.
			while (indx < dataLen && RecvBuff[indx] != 0){
				// Chr maps each byte to the char with the same code, so a byte above 0x7F becomes
				// a Latin-1 character rather than an error.
				tmpStr = tmpStr + Chr(RecvBuff[indx]);
				indx = indx + 1;
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Datos Leidos:" + tmpStr, CLoggerNamespace.CLogger.COMM );
			return tmpStr;
		}

		/// <summary>
		/// Read-record command (INS B2) for record RecNo that asks for dataLen bytes. The reply
		/// stays in RecvBuff and, together with the status word, is copied into apdu.Data.
		/// </summary>
		private void readRecord(byte RecNo, byte dataLen)
		{
			apdu.Data = array;
			apdu.bCLA = 0x80;
			apdu.bINS = 0xB2;
			apdu.bP1 = RecNo;
			apdu.bP2 = 0x00;
			apdu.bP3 = dataLen;
			apdu.IsSend = false;

			PerformTransmitAPDU(ref apdu);

		}

		private char Chr(int i)
        {
            return System.Convert.ToChar(i);
        }

		/// <summary>
		/// Submits the issuer code, writes a 4-byte record to FF 02, selects FF 04, submits the
		/// code again and writes three 6-byte records. In each of those records, the first byte and
		/// the last two bytes match the dataLen and HiAddr/LoAddr used for FileForRecord 1, 2 and 3
		/// (0x0A/AA 11, 0x10/BB 22, 0x20/CC 33), so escribirDatos and LeerDatos rely on this
		/// layout. It stops at the first command that fails, and earlier writes stay on the card.
		/// </summary>
		public bool DarFormato()
		{
			ANamespace.CLoggerNamespace.CLogger.Append("Submit Code", CLoggerNamespace.CLogger.COMM );
			SubmitIC();
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Select FF 02", CLoggerNamespace.CLogger.COMM );

			SelectFile(0xFF, 0x02);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			// These four bytes become record 0 of FF 02.
			tmpArray[0] = 0x00;
			tmpArray[1] = 0x00;
			tmpArray[2] = 0x03;
			tmpArray[3] = 0x00;

			// Case 0 skips the duplicate send.
			writeRecord(0, 0, 4, 4, ref tmpArray);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Select FF 04", CLoggerNamespace.CLogger.COMM );
			SelectFile(0xFF, 0x04);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			ANamespace.CLoggerNamespace.CLogger.Append("Submit Code", CLoggerNamespace.CLogger.COMM );
			// The code is submitted again after selecting FF 04 and before that file's records are
			// written.
			SubmitIC();

			
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			tmpArray[0] = 0x0A;
			tmpArray[1] = 0x03;
			tmpArray[2] = 0x00;
			tmpArray[3] = 0x00;
			tmpArray[4] = 0xAA;
			tmpArray[5] = 0x11;
			tmpArray[6] = 0x00;

			// Records 0, 1 and 2 of FF 04 are written in turn; a length of 6 sends tmpArray[0..5],
			// so tmpArray[6] is not part of the command.
			writeRecord(0, 0, 6, 6, ref tmpArray);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}

			tmpArray[0] = 0x10;
			tmpArray[1] = 0x02;
			tmpArray[2] = 0x00;
			tmpArray[3] = 0x00;
			tmpArray[4] = 0xBB;
			tmpArray[5] = 0x22;
			tmpArray[6] = 0x00;

			writeRecord(0, 1, 6, 6, ref tmpArray);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}
			ANamespace.CLoggerNamespace.CLogger.Append("User File BB 22 is defined", CLoggerNamespace.CLogger.COMM );

			tmpArray[0] = 0x20;
			tmpArray[1] = 0x04;
			tmpArray[2] = 0x00;
			tmpArray[3] = 0x00;
			tmpArray[4] = 0xCC;
			tmpArray[5] = 0x33;
			tmpArray[6] = 0x00;

			writeRecord(0, 2, 6, 6, ref tmpArray);
			if (retcode != ModWinsCard.SCARD_S_SUCCESS){
				ANamespace.CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM );
				return false;
			}
			
			return true;
		}


		/// <summary>
		/// Sends the 8-byte IssuerCode with P1 = 0x07 to unlock issuer-level access; the card's
		/// answer is left in retcode.
		/// </summary>
		private void SubmitIC()
		{
			// apdu.Data is pointed at the shared array before the eight code bytes are copied into
			// it.
			apdu.Data = array;
			apdu.bCLA = 0x80;
			apdu.bINS = 0x20;
			apdu.bP1 = 0x07;
			apdu.bP2 = 0x00;
			apdu.bP3 = 0x08;
			apdu.Data[0] = IssuerCode[0];
			apdu.Data[1] = IssuerCode[1];
			apdu.Data[2] = IssuerCode[2];
			apdu.Data[3] = IssuerCode[3];
			apdu.Data[4] = IssuerCode[4];
			apdu.Data[5] = IssuerCode[5];
			apdu.Data[6] = IssuerCode[6];
			apdu.Data[7] = IssuerCode[7];
			apdu.IsSend = true;
			ANamespace.CLoggerNamespace.CLogger.Append("Submit IC", CLoggerNamespace.CLogger.COMM );
			PerformTransmitAPDU(ref apdu);
		}


		/// <summary>
		/// Appends one entry to a per-day text file in a fixed log folder, and creates the folder
		/// when it is missing. The file name carries today's date as yyyy-MM-dd, so each day starts
		/// a new file. Each entry is four lines: the current time, ": ", the text, and a blank
		/// line.
		/// </summary>
		public void EscribirLog(string strLine)
		{
			System.IO.StreamWriter objWriter;

			string sDate = System.DateTime.Today.ToString("yyyy-MM-dd");
			string path_neutral = "C:\\Usuario\\Pr\\Proyecto\\DLL lectora\\lectoradll\\Log";
			if (!System.IO.Directory.Exists(path_neutral)){
				System.IO.Directory.CreateDirectory(path_neutral);
			}
			if(!System.IO.File.Exists("C:\\Usuario\\Pr\\Proyecto\\DLL lectora\\lectoradll\\Log\\logfile" + sDate + ".txt")){
				// A new StreamWriter creates the day's first file; AppendText below keeps the
				// entries already written.
				objWriter = new System.IO.StreamWriter("C:\\Usuario\\Pr\\Proyecto\\DLL lectora\\lectoradll\\Log\\logfile" + sDate + ".txt");								
			}else{
				objWriter = System.IO.File.AppendText("C:\\Usuario\\Pr\\Proyecto\\DLL lectora\\lectoradll\\Log\\logfile" + sDate + ".txt");				
			}
			objWriter.WriteLine(System.DateTime.Now);
			objWriter.WriteLine(": ");
			objWriter.WriteLine(strLine);
			objWriter.WriteLine();
			objWriter.Close();
		}


		/// <summary>
		/// Opens a user-scope PC/SC context into hContext. Every later step uses it, and
		/// soltarContexto releases it.
		/// </summary>
		public bool establecerContexto(){
			ReaderCount = 0xFF;
			retCode = ModWinsCard.SCardEstablishContext(ModWinsCard.SCARD_SCOPE_USER, 0, 0, ref hContext);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return false;
			return true;	
		}
		/// <summary>
		/// Asks for the reader list with a one-NUL group string and stores the result in
		/// _strLectora before retCode is checked, so the field changes even when the call fails.
		/// Returns the list or the literal "ERROR".
		/// </summary>
		public string listarLectoras(){
			string sReaderGroup = System.Convert.ToString(Convert.ToChar(0));
			string sReaderList = System.Convert.ToString(Convert.ToChar(0));
			int bufLen = -1;
			retCode = ModWinsCard.SCardListReaders(hContext, sReaderGroup, ref sReaderList, ref bufLen);
			_strLectora = sReaderList;
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return "ERROR";
			return sReaderList;	
		}
		/// <summary>
		/// Connects exclusively to _strLectora and accepts T=0 or T=1. The protocol the card agrees
		/// to lands in Protocol, which PerformTransmitAPDU puts in its request headers. Exclusive
		/// sharing keeps other applications off the card until desconectar runs.
		/// </summary>
		public bool conectar(){
			retCode = ModWinsCard.SCardConnect(hContext, _strLectora, ModWinsCard.SCARD_SHARE_EXCLUSIVE, ModWinsCard.SCARD_PROTOCOL_T0 |
		           ModWinsCard.SCARD_PROTOCOL_T1, ref hCard, ref Protocol);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return false;
			return true;		
		}
		/// <summary>
		/// Begins a transaction on hCard, which conectar must have opened.
		/// </summary>
		public bool comenzarTransaccion(){
			retCode = ModWinsCard.SCardBeginTransaction(hCard);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return false;
			return true;	
		}
		/// <summary>
		/// Reads the ATR through SCardStatus and returns it as uppercase hex with no separators, or
		/// "ERROR". nBytes comes back as the real ATR length, so only those bytes are formatted;
		/// for example, bytes 3B 02 give "3B02".
		/// </summary>
		public string leerATR(){
			int ReaderLen, State, nBytes;
            byte[] atrBuf = new byte[32];
			// nBytes is the 32 bytes of room that atrBuf holds.
			nBytes = 32;
			ReaderLen = 0;
			State = 0;
			
			retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref ReaderLen, ref State, ref Protocol, ref atrBuf[0], ref nBytes);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return "ERROR";
			tmpStr = "";
			
			for (int  indx = 0; indx < nBytes; indx++){
				tmpStr = tmpStr + string.Format("{0:x2}", atrBuf[indx]).ToUpper();
				
			}			
			return tmpStr;	
		}

		/// <summary>
		/// Ends the transaction with SCARD_LEAVE_CARD, leaving the card as it is; the connection
		/// stays open until desconectar.
		/// </summary>
		public bool terminarTransaccion(){
			retCode = ModWinsCard.SCardEndTransaction(hCard, ModWinsCard.SCARD_LEAVE_CARD);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS){
				return false;
			}
			return true;		
		}

		/// <summary>
		/// Disconnects with SCARD_UNPOWER_CARD, so the card is powered down and the next operation
		/// starts from a fresh connection.
		/// </summary>
		public bool desconectar(){
			retCode = ModWinsCard.SCardDisconnect(hCard, ModWinsCard.SCARD_UNPOWER_CARD);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return false;
			return true;	
		}
		/// <summary>
		/// Releases hContext. This is the last step of every public operation and of each failure
		/// path that gets this far.
		/// </summary>
		public bool soltarContexto(){
			retCode = ModWinsCard.SCardReleaseContext(hContext);
			if (retCode != ModWinsCard.SCARD_S_SUCCESS) return false;
			return true;
		}
	}
}

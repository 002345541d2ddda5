/*
 * Drives a smart card through a PC/SC reader via the ModWinsCard wrappers, and exposes the class
 * to COM through an auto-dual class interface. It can read the ATR, write and read fixed-length
 * user records, format the card, submit codes, change a PIN, select files, fetch card info,
 * rewrite the ATR record and send free-form commands. Each public operation opens its own session
 * in a fixed order (establish context, list readers, connect, begin transaction), runs one card
 * routine, then unwinds in reverse: end transaction, disconnect, release context. The card
 * routines fill the single shared apdu record, whose Data points at the shared array buffer.
 * PerformTransmitAPDU turns that record into bytes, calls SCardTransmit and leaves the reply as
 * hex in sTemp. Session calls report through retCode and transmits through retcode, and every
 * handle and buffer is an instance field, so one instance must run one operation at a time.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GarteLorNamespace
{
    //-----Class Interfaz---
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class QuavaNorClass : IHSCard
    {
       
        /// <summary>
        /// Reader string stored by listarLectoras from SCardListReaders. conectar and every
        /// SCardStatus call pass it as the reader name, so it must be set earlier in the same
        /// operation.
        /// </summary>
        private String _strLectora;
        /// <summary>
        /// Filled by SCardConnect with the protocol negotiated from T0 or T1 and used as dwProtocol
        /// in PerformTransmitAPDU. The SCardStatus calls also write it back.
        /// </summary>
        private Int32 Protocol;
        /// <summary>
        /// Context handle from establecerContexto. listarLectoras and conectar need it, and
        /// soltarContexto releases it. Each public operation opens and releases its own.
        /// </summary>
        private int hContext;
        /// <summary>
        /// Card handle from conectar. The transaction calls, SCardStatus and SCardTransmit use it
        /// until desconectar.
        /// </summary>
        private int hCard;

        private int ReaderCount;
        /// <summary>
        /// Result of the session calls (establish, list, connect, begin and end transaction,
        /// disconnect, release) and of SCardStatus.
        /// </summary>
        private int retCode;
        private int ActiveProtocol;
        /// <summary>
        /// Result of the last SCardTransmit, set only in PerformTransmitAPDU. After sending a
        /// command, the card routines check this field, not retCode.
        /// </summary>
        private int retcode;
        private string sReaderList;
        private string sReaderGroup;


        public ModWinsCard.SCARD_IO_REQUEST ioRequest = new ModWinsCard.SCARD_IO_REQUEST();
        /// <summary>
        /// Outgoing command bytes: five header bytes, then up to 255 data bytes because P3 is a
        /// byte. At most 260 of the 262 bytes are used.
        /// </summary>
        private byte[] SendBuff = new byte[262];
        /// <summary>
        /// Incoming reply: at most P3 data bytes plus two status bytes, which is 257 when P3 is
        /// 255.
        /// </summary>
        private byte[] RecvBuff = new byte[262];
        private int SendLen;
        private int RecvLen;
        /// <summary>
        /// Loop index used by PerformTransmitAPDU. escribirDatos and LeerDatos declare a local indx
        /// that hides it.
        /// </summary>
        private int indx;
        /// <summary>
        /// Lengths passed to SCardTransmit. RecvBuffLen goes in as the expected reply size and
        /// comes back as the size received, which bounds the logged reply hex.
        /// </summary>
        private int SendBuffLen;
        private int RecvBuffLen;
        /// <summary>
        /// Staging buffer for writeRecord in escribirDatos and DarFormato. writeRecord copies
        /// maxLen bytes from it, so maxLen must not exceed its 64 bytes, which is also the longest
        /// record (file 4).
        /// </summary>
        private byte[] tmpArray = new byte[64];//-->En C puro era 55 items
        /// <summary>
        /// The one data buffer behind apdu.Data. Commands put their payload here, and a read copies
        /// P3 plus two bytes back into it, so a read's P3 must stay at or below 254.
        /// </summary>
        private byte[] array = new byte[256];

        //Longitudes de los archivos de la tarjeta
        public int inLongitudFile1 = 10;
        /// <summary>
        /// Record lengths 10, 16, 32 and 64 for files 1 to 4. escribirDatos and LeerDatos set the
        /// same numbers as literals in dataLen, so a change here has to be matched there.
        /// </summary>
        public int inLongitudFile2 = 16;
        public int inLongitudFile3 = 32;
        public int inLongitudFile4 = 64;

        //variable para comandos transmitidos o recibidos con el lector de Tarjeta
        private byte HiAddr;
        /// <summary>
        /// HiAddr and LoAddr are the two file-ID bytes passed to SelectFile, and dataLen is the
        /// record length. The file selector in escribirDatos or LeerDatos sets all three, and they
        /// keep their values between calls.
        /// </summary>
        private byte LoAddr;
        private byte dataLen;
        private Int32 Aprotocol;
        /// <summary>
        /// Single command record shared by every card routine. Before each transmit its CLA, INS,
        /// P1, P2, P3 and IsSend are overwritten, so two routines must never interleave on one
        /// instance.
        /// </summary>
        private ModWinsCard.APDURec apdu = new ModWinsCard.APDURec();

        /// <summary>
        /// Loop index for writeRecord's copy loops.
        /// </summary>
        private int i;
        /// <summary>
        /// LeerDatos and leerATR build their return text here. The card routines overwrite it with
        /// the ATR hex after their SCardStatus call.
        /// </summary>
        private string tmpStr;
        /// <summary>
        /// Hex text of the last reply seen by PerformTransmitAPDU, with a space before each byte.
        /// SendReceiveCommands and the Contexto methods return it.
        /// </summary>
        private string sTemp;


        //Prueba de ingreso de contexto
       
        public string SName()
        {
            // Checks only that a PC/SC context can be opened and released, with no reader listing
            // and no card access. It returns one of three fixed strings.
            if (establecerContexto() == true)
            {
                if (soltarContexto() == true)
                {
                    return "Contexto OK"; 
                }
                else return "Soltar NOK";
            }
            else return "Contexto NOK";
        }   



        //1)IdentificarTarjeta()
        public string identificarTarjeta()
        {
            // Runs a full session to read the ATR and returns it as uppercase hex without
            // separators, so bytes 0x3B, 0x02 give "3B02". Every failure returns a text that
            // starts with "ERROR" instead, so callers tell the two apart by content. Each failure
            // branch undoes the steps already taken, in reverse order of setup.
            String strATR = "";

            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                // No context exists yet, so there is nothing to undo before returning.
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en establecerContexto()";
            }

            //paso1B) Listar las lectoras

            if (listarLectoras() == "ERROR")
            {
                // listarLectoras reports failure with the literal string "ERROR", not a bool. Only
                // the context is open at this point.
                if (soltarContexto() == false)
                {
                    // "GRAVE" marks a failure inside the cleanup itself. The method returns at
                    // once, and any later cleanup step is skipped.
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en listarLectoras()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en listarLectoras()";
            }


            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                // Connecting failed, so the context is the only thing left to release.
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en conectar()";
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                // A failed transaction start leaves the card connected, so it is disconnected
                // before the context is released. The number after GRAVE tells which cleanup step
                // failed.
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en comenzarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en comenzarTransaccion()";
            }


            //Paso 4) Leo El ATR
            strATR = leerATR();

            // leerATR returns "ERROR" when SCardStatus fails. It runs while the transaction is
            // held.
            if (strATR == "ERROR")
            {
                // With the transaction open, cleanup needs all three steps: end transaction,
                // disconnect, release.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en leerATR()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en leerATR()";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en leerATR()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en leerATR()";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en leerATR()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 3 en leerATR()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en leerATR()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en leerATR()";
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                // Ending the transaction failed, but the card is still disconnected and the
                // context released before returning.
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en terminarTransaccion()";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en terminarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en terminarTransaccion()";
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en desconectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en desconectar()";
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                // Even after the ATR was read, a failed release turns the result into an error
                // text.
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto() ", CLoggerNamespace.CLogger.COMM);
                return "ERROR en soltarContexto()";
            }

            CLoggerNamespace.CLogger.Append("Identificar Tarjeta: IDENTIFIQUE ATR ", CLoggerNamespace.CLogger.COMM);
            // The ATR text was taken while connected. The connection and context are already
            // closed, so nothing stays open after return.
            return strATR;

        }

        //2)escribirEnTarjeta(..)

        public Boolean escribirenTarjeta(String strDatosToW, int inFileSel)
        {

            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                // Writes strDatosToW to user file inFileSel (1 to 4) inside a full session and
                // returns true only if the write and every close-down step succeed. This first
                // failure has nothing to undo. Every later failure undoes what was opened, in
                // reverse order, and also returns false, so the log entry is the only way to tell
                // failures apart.
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 4)  Escribo en la Tarjeta
            if (escribirDatos(strDatosToW,inFileSel) == false)
            {
                // escribirDatos fails for null text, text longer than the record, a failed select
                // or write transmit, or a failed status call, and each case comes here.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            CLoggerNamespace.CLogger.Append("Escritura correcta", CLoggerNamespace.CLogger.COMM);
            return true;
        }


        //2B)SendReceiveCommands(...)

        public string SendReceiveCommands(byte byCLA_,byte byINS_,byte byP1_, byte byP2_, String strDatosToSend)
        {
            // Sends one command built from CLA, INS, P1, P2 and the ASCII bytes of strDatosToSend,
            // and returns the card's reply as hex from sTemp. Most failures return null, but some
            // cleanup failures return an error string, so callers must test for null and for texts
            // that start with "ERROR".
            String sSend;            
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                // Unlike the other branches here, this one returns a text rather than null.
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 4)  Escribo en la Tarjeta
            if (EnviarComandoATarjeta(byCLA_, byINS_, byP1_, byP2_, strDatosToSend) == false)
            {
                // EnviarComandoATarjeta fails when its transmit or the SCardStatus call after it
                // fails.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en EnviarComandoATarjeta(..)", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE  en EnviarComandoATarjeta(..)";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            // sTemp still holds the reply to EnviarComandoATarjeta's transmit, because none of the
            // close-down steps touch it. A sent command expects at most two reply bytes, so bytes
            // 0x12 and 0x34 come back as " 12 34", with a leading space.
            sSend = sTemp;
            return sSend;
        }



        //3)leerEnTarjeta()
        public string LeerEnTarjeta(int inFileSelected)
        {
            // Reads user file inFileSelected inside a full session and returns its text, or a
            // string that starts with "ERROR". The order of setup and cleanup matches
            // identificarTarjeta.
            String strReadDataFromCard;

            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return "ERROR en establecerContexto()";
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en listarLectoras()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en listarLectoras()";
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en conectar()";
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en comenzarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en comenzarTransaccion()";
            }



            //Paso 4)  Leo Datos de Tarjeta
            strReadDataFromCard = LeerDatos(inFileSelected);

            // The test is exact equality, so a record whose text is exactly "ERROR" is taken as a
            // failed read.
            if (strReadDataFromCard == "ERROR")
            {
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en strDatosLeidosTarjeta";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en strDatosLeidosTarjeta";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 3 en strDatosLeidosTarjeta";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                return "ERROR en escribirDatos(DatosToW)";
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en terminarTransaccion()";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en terminarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en terminarTransaccion()";
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en desconectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en desconectar()";
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en soltarContexto()";
            }

            CLoggerNamespace.CLogger.Append("Lectura correcta", CLoggerNamespace.CLogger.COMM);
            // The text was built from RecvBuff before the session was closed, so closing does not
            // change it.
            return strReadDataFromCard;
        }







        //Metodo para llenar el arreglo de nombres de lectoras
        public string ListarLectorasCards()
        {
           // Opens a context only long enough to list readers and returns the list string. No card
           // connection is made, so no card needs to be present.
           string strCardReadersOnLine;

            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return "ERROR en establecerContexto()";
            }

            //Paso 1B) Listar las Lectoras Presentes
            strCardReadersOnLine = listarLectoras();
            if (strCardReadersOnLine == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en listarLectoras()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en listarLectoras()";
            }


            //Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en soltarContexto()";
            }
            
            // Reached only after the list was read and the context released.
            CLoggerNamespace.CLogger.Append("Lectora Listada Correctamente", CLoggerNamespace.CLogger.COMM);         
            return strCardReadersOnLine;
        }





        //---------------Metodo para Ajustar el Formato en la Tarjeta Contactless------------
        public string DarFormatoenTarjeta(byte[] byCodeIcFormato, byte byCodeNoFormato)
        {


            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                // Formats the card through DarFormato inside a full session and returns "OK" or a
                // text that starts with "ERROR". DarFormato submits byCodeIcFormato with code
                // number byCodeNoFormato. Nothing is open yet at this first check.
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return "ERROR en establecerContexto()";
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en listarLectoras()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en listarLectoras()";
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en conectar()";
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en comenzarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en comenzarTransaccion()";
            }



            //Paso 4) defino el Formato de la tarjeta
            if (DarFormato(byCodeIcFormato,byCodeNoFormato) == false)
            {
                // DarFormato can stop partway, after some records are already written. Ending the
                // transaction only releases the lock and does not undo those writes.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en strDatosLeidosTarjeta";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en strDatosLeidosTarjeta";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 3 en strDatosLeidosTarjeta", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 3 en strDatosLeidosTarjeta";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en escribirDatos(DatosToW)", CLoggerNamespace.CLogger.COMM);
                return "ERROR en escribirDatos(DatosToW)";
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en terminarTransaccion()";
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 2 en terminarTransaccion()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en terminarTransaccion()";
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en desconectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en desconectar()";
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return "ERROR en soltarContexto()";
            }

            CLoggerNamespace.CLogger.Append("Lectura correcta", CLoggerNamespace.CLogger.COMM);
            return "OK";
        }



        //---------------Metodo para Cambiar el PIN enmascarado en la Tarjeta---------------
        public string ContextoChangePin(String strPinToSend, byte[] byICCodeSubmit,byte byIcCodeNoPin)
        {
            // Submits the IC code and sends the PIN-change command inside a full session, then
            // returns the PIN command's reply hex from sTemp. Like SendReceiveCommands, it returns
            // null on most failures and an error text on a few.
            String sSend;
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }
            

            //Paso 4)  Cambio el PIN en la Tarjeta
            if (ChangePin(strPinToSend, byICCodeSubmit, byIcCodeNoPin) == false)
            {
                // ChangePin returns false when the IC submit transmit fails or the final status
                // call fails.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en EnviarComandoATarjeta(..)", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE  en EnviarComandoATarjeta(..)";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            // sTemp holds the reply to the PIN command, the last transmit ChangePin made, not the
            // reply to the IC submit before it.
            sSend = sTemp;
            return sSend;
        }






        //-----------------------------------------------------------------------------------------
        //---------------Metodo para Cambiar el FileID enviando un array en la Tarjeta---------------
        //-----------------------------------------------------------------------------------------
        public string ContextoSelectFile(byte[] strDataSelectFile)
        {
            // Selects a file by the first two bytes of strDataSelectFile inside a full session. It
            // returns the select reply hex from sTemp, or null on most failures.
            String sSend;
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 4)  Escribo en la Tarjeta
            if (SelectFileByFileID(strDataSelectFile) == false)
            {
                // SelectFileByFileID fails only when its status call fails, since the select
                // transmit result is not returned.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en SelectFileByFileID(..)", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE  en terminarTransaccion(..)";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en SelectFileByFileID()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en SelectFileByFileID()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en SelectFileByFileID()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            sSend = sTemp;
            return sSend;
        }


        //-----------------------------------------------------------
        //---------------Metodo para SubmitCodeToCard----------------
        //-----------------------------------------------------------

        public string ContextoSubmitCodeToCard(String strDataToSend, byte byP1Data)
        {
            // Sends the code-submit command with P1 set to byP1Data inside a full session. It
            // returns the reply hex from sTemp, or null on most failures.
            String sSend;
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 4)  Escribo en la Tarjeta
            if (SubmitCodeToCard(strDataToSend, byP1Data) == false)
            {
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en EnviarComandoATarjeta(..)", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE  en EnviarComandoATarjeta(..)";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            sSend = sTemp;
            return sSend;
        }






        //-----------------------------------------------------------
        //---------------Metodo para GetCardInfo----------------
        //-----------------------------------------------------------
        public string ContextoGetCardInfo(byte byP1Data,byte byP3Data)
        {
            // Sends the card-info command with the caller's P1 and P3 inside a full session. The
            // command goes out as a send, so the sTemp returned holds at most the two status
            // bytes.
            String sSend="";
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE en conectar()";
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE 1 en comenzarTransaccion()";
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 4)  Escribo en la Tarjeta
            if (GetCardInfo(byP1Data,byP3Data) == false)
            {
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en EnviarComandoATarjeta(..)", CLoggerNamespace.CLogger.COMM);
                    return "ERROR GRAVE  en EnviarComandoATarjeta(..)";
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return null;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return null;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            sSend = sTemp;
            return sSend;
        }








        //-----------------------------------------------------------
        //------------------Metodo para Cambiar el ATR---------------
        //-----------------------------------------------------------
        public Boolean ContextoUpdateATR(byte[] byN_ATR, byte byCantDigATR, byte[] byATRIcSubCode, byte byCodeNo)
        {
            //Paso 1) Establecer el Contexto
            if (establecerContexto() == false)
            {
                // Rewrites the ATR record through UpdateATR inside a full session and returns true
                // only if that and every close-down step succeed. Nothing is open yet at this
                // check.
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en establecerContexto() ", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 1B) Listar las Lectoras Presentes
            if (listarLectoras() == "ERROR")
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en listarLectoras() ", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en listarLectoras()", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 2)Me conecto...
            if (conectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en conectar()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en conectar()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 3) Comienzo la Transaccion
            if (comenzarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }

                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("escribirenTarjeta(...): ERROR GRAVE 2 en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en comenzarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 4)  Escribo en la Tarjeta
            if (UpdateATR(byN_ATR, byCantDigATR, byATRIcSubCode, byCodeNo) == false)
            {
                // UpdateATR fails when the select of its file, the IC submit or the record write
                // fails.
                if (terminarTransaccion() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE  en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en Desconectar()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en SoltarContexto()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en UpdateATR(strN_ATR,inCantDigATR)", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            //Paso 5) Termino Transaccion
            if (terminarTransaccion() == false)
            {
                if (desconectar() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 1 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE 2 en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en terminarTransaccion()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 6) Me Desconecto...
            if (desconectar() == false)
            {
                if (soltarContexto() == false)
                {
                    CLoggerNamespace.CLogger.Append("ERROR: ERROR GRAVE en desconectar()", CLoggerNamespace.CLogger.COMM);
                    return false;
                }
                CLoggerNamespace.CLogger.Append("ERROR: ERROR en desconectar()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Paso 7) Libero el Contexto
            if (soltarContexto() == false)
            {

                CLoggerNamespace.CLogger.Append("ERROR: ERROR en soltarContexto()", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            CLoggerNamespace.CLogger.Append("SEND RECEIVE COMMANDS  correcto", CLoggerNamespace.CLogger.COMM);
            return true;
        }



        //3)escribirDatos(string strDatosToW)
        public Boolean escribirDatos(String strDatosToW,int inFileSelected)
        {
            // Needs a connected card and an open transaction from the caller. It picks the record
            // by file selector, selects it, writes the text as ASCII padded with zeros to the full
            // record length, then reads the card status. This log line runs before the null check,
            // and a null string concatenates as empty.
            CLoggerNamespace.CLogger.Append("ERROR: strDatosToW: " + strDatosToW, CLoggerNamespace.CLogger.COMM);
            int indx, len;
            byte[] pbAtr;

            Int32 pcbAtrLen;
            Int32 pdwState;

            // Null text fails before any command is sent.
            if (strDatosToW == null)
            {
                CLoggerNamespace.CLogger.Append("ERROR: strDatosToW NULL", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            //Elijo archivos Para Grabar en la Tarjeta
            if (inFileSelected == 1)
            {
                // File 1 is ID AA 11 (LoAddr 17 is 0x11) with a 10-byte record. The other
                // selectors follow the same pattern: BB 22, CC 33 and DD 44 with 16, 32 and 64
                // bytes. Any other selector leaves HiAddr, LoAddr and dataLen as an earlier call
                // set them, or zero in a new instance.
                HiAddr = 0xAA;//170 en decimal
                LoAddr = 17;
                dataLen = 10;
            }
            if (inFileSelected == 2)
            {
                HiAddr = 0xBB;//187 en decimal
                LoAddr = 34;
                dataLen = 16;
            }
            if (inFileSelected == 3)
            {
                HiAddr = 0xCC;//204 en decimal
                LoAddr = 51;
                dataLen = 32;
            }
            if (inFileSelected == 4)
            {
                HiAddr = 0xDD;//221 en decimal
                LoAddr = 68;
                dataLen = 64;
            }
            


            

            // Text longer than the record would be cut short, or overrun tmpArray.
            if (strDatosToW.Length > dataLen)
            {
                return false;
            }

            //Step 1 --> SelectFile
            SelectFile(HiAddr, LoAddr);
            // SelectFile reports through retcode, the result of its transmit.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }

            //Step 2 --writeRecord(0, 0, dataLen, dataLen, data to file "Add" for file selected)(in tmpArray())
            indx = 0;
            // The rest of the record is zeros, not the bytes of an earlier write.
            Array.Clear(tmpArray, 0, tmpArray.Length);


            //Generacion del arreglo con los datos en Hexdemical dentro del array tmpArray
            while (indx < strDatosToW.Length)
            {


                // Each character becomes one ASCII byte in tmpArray. Non-ASCII characters come out
                // as the ASCII encoder's replacement byte.
                tmpArray[indx] = (byte)Asc(strDatosToW.Substring(indx, 1));
                // For "AB" in file 1, tmpArray ends as 41 42 followed by eight zeros. writeRecord
                // then sends 80 D2 00 00 0A with those ten bytes twice, since caseType 1 adds a
                // first write of the same length.
                indx++;
            }
            //Creo el archivo completo en ASCII dentro de la Tarjeta...
            writeRecord(1, 0, dataLen, dataLen, ref tmpArray);
            // Only the second transmit inside writeRecord sets the retcode checked here.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }

            //---Lo ultimo abajo en copias de Visual 
            CLoggerNamespace.CLogger.Append("Datos leidos estan siendo grabados en la tarjeta.", CLoggerNamespace.CLogger.COMM);
            // After a successful write the card status is read, and its ATR hex lands in tmpStr.
            // The method's result now depends only on that call succeeding.
            pbAtr = new byte[32];
            pcbAtrLen = 32;
            pdwState = 0;
            len = 0;
            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref len, ref pdwState, ref Protocol, ref pbAtr[0], ref pcbAtrLen);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            indx = 0;
            while (indx < pcbAtrLen)
            {

                tmpStr += String.Format("{0:x2}", pbAtr[indx]).ToUpper();
                indx++;
            }
            return true;

        }








        //4)EnviarComandoATarjeta(..)
        public Boolean EnviarComandoATarjeta(byte byCLA, byte byINS, byte byP1, byte byP2, String strDatosComando)
        {
            //Prepara la Informacion del APDU a enviar
            apdu.Data = array;
            // Needs a connected card and an open transaction. The text is encoded as ASCII, and a
            // null string throws here. P3 is the byte count, so the text must fit in 255 bytes.
            // For example, "AB" with CLA 0x80 and INS 0x10 goes out as 80 10 P1 P2 02 41 42.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(strDatosComando);

            apdu.bCLA = byCLA;
            apdu.bINS = byINS;
            apdu.bP1 = byP1;
            apdu.bP2 = byP2;
            apdu.bP3 = (byte)bytes.Length;
            for (int iIndex1 = 0; iIndex1 < bytes.Length; ++iIndex1)
            {
                apdu.Data[iIndex1] = bytes[iIndex1];
            }

            apdu.IsSend = true;//-->Se indica que son datos a enviar a la tarjeta

            CLoggerNamespace.CLogger.Append("SENDING DATA TO CARD - COMMAND SENDER", CLoggerNamespace.CLogger.COMM);
            // A failed transmit returns false. The card's reply is left in sTemp.
            PerformTransmitAPDU(ref apdu);
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }
            int iPdwStatus;
            int cching;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            iPdwStatus = 0;
            cching = 0;

           // Reads the card status after the command. A failed status call makes the result false
           // even though the command was sent, and on success tmpStr holds the ATR hex.
           retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref cching, ref iPdwStatus, ref Protocol, ref pbAtr[0], ref cch);
           
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            for (int iIndex = 0; iIndex < cch; iIndex++)
            {
                tmpStr += String.Format("{0:x2}", pbAtr[iIndex]).ToUpper();
            }
            return true;
        }



        //---------------Metodo para Cambiar el PIN enmascarado en la Tarjeta---------------
        public Boolean ChangePin(string strDataToPin,byte[] byICSubmitCode,byte byCodeNo)
        {

            //Prepara la Informacion del APDU a enviar
            SubmitIC(byICSubmitCode, byCodeNo);
            // SubmitIC has sent the eight-byte IC code with P1 set to byCodeNo. If that transmit
            // fails, the PIN command is never sent.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }

            apdu.Data = array;
            Array.Clear(array, 0, array.Length);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(strDataToPin);

            // 128 and 36 are 0x80 and 0x24, so the header goes out as 80 24 00 00 08, followed by
            // eight data bytes.
            apdu.bCLA = 128;    //--> 128
            apdu.bINS = 36;    //--> 36 - comando para cambiar el PIN en la tarjeta
            apdu.bP1 = 0;   //--> 0
            apdu.bP2 = 0;   //--> 0
            // P3 is fixed at 8 whatever the PIN length. A shorter PIN is padded with zeros, and a
            // PIN over 256 characters throws.
            apdu.bP3 = 8; //--> 8
            for (int iIndex1 = 0; iIndex1 < bytes.Length; ++iIndex1)
            {
                apdu.Data[iIndex1] = bytes[iIndex1];
            }

            apdu.IsSend = true;//-->Se indica que son datos a enviar a la tarjeta

            CLoggerNamespace.CLogger.Append("SENDING DATA TO CARD - COMMAND SENDER", CLoggerNamespace.CLogger.COMM);
            // The value returned below comes from SCardStatus. The retcode of this transmit is not
            // read before returning.
            PerformTransmitAPDU(ref apdu);
            int iPdwStatus;
            int cching;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            iPdwStatus = 0;
            cching = 0;

            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref cching, ref iPdwStatus, ref Protocol, ref pbAtr[0], ref cch);

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            for (int iIndex = 0; iIndex < cch; iIndex++)
            {
                tmpStr += String.Format("{0:x2}", pbAtr[iIndex]).ToUpper();
            }
            return true;
        }






        //---------------Metodo para Cambiar el FileID enviando un array en la Tarjeta---------------
        public Boolean SelectFileByFileID(byte[] byFileID)
        {

            //Prepara la Informacion del APDU a enviar
            apdu.Data = array;
            
            // Builds the same select command as SelectFile, 80 A4 00 00 02, but from a caller
            // array. P3 is 2, so only the first two bytes of byFileID are sent. Every byte is
            // still copied into array, and an array of more than 256 bytes throws.
            apdu.bCLA = 0x80;    //--> 80
            apdu.bINS = 0xA4;    //--> A4 - comando para seleccionar file
            apdu.bP1 = 0;   //--> 0
            apdu.bP2 = 0;   //--> 0
            apdu.bP3 = 2; //--> 2 Length of Bytes To Send...
            for (int iIndex1 = 0; iIndex1 < byFileID.Length; ++iIndex1)
            {
                apdu.Data[iIndex1] = byFileID[iIndex1];
            }

            apdu.IsSend = true;//-->Se indica que son datos a enviar a la tarjeta

            CLoggerNamespace.CLogger.Append("SENDING DATA TO CARD - COMMAND SENDER", CLoggerNamespace.CLogger.COMM);
            // As in ChangePin, the return value rests on the status call below and not on retcode.
            PerformTransmitAPDU(ref apdu);
            int iPdwStatus;
            int cching;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            iPdwStatus = 0;
            cching = 0;

            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref cching, ref iPdwStatus, ref Protocol, ref pbAtr[0], ref cch);

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            for (int iIndex = 0; iIndex < cch; iIndex++)
            {
                tmpStr += String.Format("{0:x2}", pbAtr[iIndex]).ToUpper();
            }
            return true;
        }





        //---------------Metodo para SubmitCodeToCard---------------
        public Boolean SubmitCodeToCard(String strDataToCard,byte byP1)
        {

            //Prepara la Informacion del APDU a enviar
            apdu.Data = array;
            // Same header layout as SubmitIC (80 20 P1 00 08), but the eight data bytes come from
            // an ASCII string. array is zeroed first, so shorter text is padded with zeros, and
            // text over 256 bytes throws in the copy.
            Array.Clear(array, 0, array.Length);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(strDataToCard);

            apdu.bCLA = 0x80;    //--> 80
            apdu.bINS = 0x20;    //--> 20 - comando para submit code
            apdu.bP1 = byP1;
            apdu.bP2 = 0;   //--> 0
            apdu.bP3 = 8; //--> 8 Length of Bytes To Send...
            for (int iIndex1 = 0; iIndex1 < bytes.Length; ++iIndex1)
            {
                apdu.Data[iIndex1] = bytes[iIndex1];
            }

            apdu.IsSend = true;//-->Se indica que son datos a enviar a la tarjeta

            CLoggerNamespace.CLogger.Append("SENDING DATA TO CARD - COMMAND SENDER", CLoggerNamespace.CLogger.COMM);
            PerformTransmitAPDU(ref apdu);
            int iPdwStatus;
            int cching;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            iPdwStatus = 0;
            cching = 0;

            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref cching, ref iPdwStatus, ref Protocol, ref pbAtr[0], ref cch);

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            for (int iIndex = 0; iIndex < cch; iIndex++)
            {
                tmpStr += String.Format("{0:x2}", pbAtr[iIndex]).ToUpper();
            }
            return true;
        }



        //--------Metodo para GetCardInfoy-----------------
        public Boolean GetCardInfo(byte byP1CardInfo,byte byP3CardInfo)
        {

            //Prepara la Informacion del APDU a enviar
            apdu.Data = array;

            // Sends 80 14 P1 00 P3. IsSend is true, so PerformTransmitAPDU sends P3 bytes from
            // array as data and accepts only a two-byte reply. array is neither filled nor cleared
            // here, so those bytes are whatever earlier commands left in it.
            apdu.bCLA = 0x80;    //--> 80
            apdu.bINS = 0x14;    //--> 14 - comando para GetCardInfo
            apdu.bP1 = byP1CardInfo;   //--> Ver Especificacion del Metodo
            apdu.bP2 = 0;   //--> 0
            apdu.bP3 = byP3CardInfo; //--> Ver Especificacion del Metodo

            apdu.IsSend = true;//-->Se indica que son datos a enviar a la tarjeta

            CLoggerNamespace.CLogger.Append("SENDING DATA TO CARD - COMMAND SENDER", CLoggerNamespace.CLogger.COMM);
            PerformTransmitAPDU(ref apdu);
            int iPdwStatus;
            int cching;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            iPdwStatus = 0;
            cching = 0;

            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref cching, ref iPdwStatus, ref Protocol, ref pbAtr[0], ref cch);

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("retCode != ModWinsCard.SCARD_S_SUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            tmpStr = "";
            for (int iIndex = 0; iIndex < cch; iIndex++)
            {
                tmpStr += String.Format("{0:x2}", pbAtr[iIndex]).ToUpper();
            }
            return true;
        }





        //---------------Metodo para Cambiar el ATR enviando comandos en la Tarjeta-----------
        public Boolean UpdateATR(byte[] byNewATR,byte num_historical_byte,byte[] byICCode,byte byCodeNo)
        {
            // Needs a connected card and an open transaction. It selects file FF 07, submits the
            // IC code, then writes one 17-byte record: 0x11, num_historical_byte, and the last
            // num_historical_byte bytes of byNewATR.
            int iIndex;
            byte[] TMPAPDU = new byte[byNewATR.Length];
            SelectFile(0xFF, 0x07);//Select Lowlevel file

            // SelectFile and SubmitIC both report through retcode.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }
            SubmitIC(byICCode, byCodeNo);//Submit IC Code...

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }
            //Guarda el arreglo que entra...
            TMPAPDU = byNewATR;
            string strATR;
            strATR = null;
            for (iIndex = 0; iIndex < TMPAPDU.Length; ++iIndex)
            {
                //Convierte a String la entrada byNewATR...que entra originalmente en UpdateATR...Luego concatena o encadena los valores mostrandolo en pantalla...
                strATR += String.Format("{0:x2}", TMPAPDU[iIndex]).ToUpper();
            }
            // Logs the whole input array as uppercase hex without separators.
            CLoggerNamespace.CLogger.Append("TMPAPDU: " + strATR, CLoggerNamespace.CLogger.COMM);
            int indx;
            byte[] length = new byte[35];
            byte addr;
            // addr starts at 2 because bytes 0 and 1 of the record are filled after the switch.
            addr = 2;
            switch (num_historical_byte)
            {

                case 0x0A:
                    CLoggerNamespace.CLogger.Append("CASE 0x0A: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    // Copies the last ten input bytes to record positions 2 to 11. For a 20-byte
                    // byNewATR, indx runs from 10 to 19. The cases for 0x0B to 0x0F do the same
                    // with 11 to 15 bytes. byNewATR must hold at least that many bytes, or the
                    // start index goes below zero and throws.
                    indx = TMPAPDU.Length - 10;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }
                    break;
                case 0x0B:
                    CLoggerNamespace.CLogger.Append("CASE 0x0B: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    indx = TMPAPDU.Length - 11;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }
                    break;
                case 0x0C:
                    CLoggerNamespace.CLogger.Append("CASE 0x0C: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    indx = TMPAPDU.Length - 12;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }
                    break;
                case 0x0D:
                    CLoggerNamespace.CLogger.Append("CASE 0x0D: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    indx = TMPAPDU.Length - 13;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }
                    break;
                case 0x0E:
                    CLoggerNamespace.CLogger.Append("CASE 0x0E: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    indx = TMPAPDU.Length - 14;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }
                    break;
                case 0x0F:
                    CLoggerNamespace.CLogger.Append("CASE 0x0F: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    indx = TMPAPDU.Length - 15;
                    while (indx < TMPAPDU.Length)
                    {
                        length[addr++] = TMPAPDU[indx++];
                    }

                    break;
                // Counts outside 0x0A to 0x0F copy nothing, but the record is still written, with
                // zeros after the header.
                default:
                    CLoggerNamespace.CLogger.Append("CASE DEFAULT: " + String.Format("{0:x2}", num_historical_byte).ToUpper(), CLoggerNamespace.CLogger.COMM);
                    break;
            }
            // 0x11 is 17, the DataLen passed to writeRecord below. Byte 1 repeats the count.
            length[0] = 0x11;
            length[1] = num_historical_byte;

            // With caseType 0, writeRecord copies all 35 bytes of length into array but sends one
            // write with P3 = 17, so only length[0] to length[16] reach the card. For example,
            // count 0x0C with a 20-byte input sends 11 0C, input bytes 8 to 19, then three zeros.
            writeRecord(0, 0, 35, 17, ref length);
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }

            return true;
        }







        //Metodo que escribe en la tarjeta
        private void writeRecord(int caseType, byte RecNo, byte maxLen, byte DataLen, ref byte[] ApduIn)
        {
            // Sends write commands 80 D2 RecNo 00 P3 with data from ApduIn. Both writes copy
            // maxLen bytes from ApduIn into apdu.Data, so ApduIn must hold at least maxLen bytes.
            // apdu.Data must already point at array, which the SelectFile or SubmitIC run before
            // each call sets.
            if (caseType == 1)
            {
                apdu.bCLA = 0x80;
                apdu.bINS = 0xD2;//(0xD2) es EEPROM control CMD, Writes to smart card memory starting at the address specified
                apdu.bP1 = RecNo;
                apdu.bP2 = 0x00;
                apdu.bP3 = maxLen;
                apdu.IsSend = true;
                for (i = 0; i < maxLen; i++)
                {
                    apdu.Data[i] = ApduIn[i];
                }
                PerformTransmitAPDU(ref apdu);
            }
            // This write runs for every caseType, and its transmit result is the retcode callers
            // see.
            apdu.bCLA = 0x80;
            apdu.bINS = 0xD2;//(0xD2) es EEPROM control CMD, Writes to smart card memory starting at the address specified
            apdu.bP1 = RecNo;
            apdu.bP2 = 0x00;
            apdu.bP3 = DataLen;
            apdu.IsSend = true;
            for (i = 0; i < maxLen; i++)
            {
                apdu.Data[i] = ApduIn[i];
            }


            
            CLoggerNamespace.CLogger.Append("Write to FF02", CLoggerNamespace.CLogger.COMM);
            PerformTransmitAPDU(ref apdu);
        }







        //*************************************
        //Metodo para enviar datos al la Tarjeta
        //*************************************
        private void PerformTransmitAPDU(ref ModWinsCard.APDURec apdu)
        {

            // Build Command

            SendBuff[0] = apdu.bCLA;
            // Lays out the header as CLA INS P1 P2 P3 in SendBuff[0..4]. With IsSend, P3 data
            // bytes follow and only two status bytes are expected back. Otherwise only the header
            // goes out and P3 data bytes plus two status bytes are expected. For example,
            // readRecord(0, 10) sends 80 B2 00 00 0A and expects 12 bytes.
            SendBuff[1] = apdu.bINS;
            SendBuff[2] = apdu.bP1;
            SendBuff[3] = apdu.bP2;
            SendBuff[4] = apdu.bP3;


            if (apdu.IsSend)
            {
                for (indx = 0; indx < apdu.bP3; indx++)
                {
                    SendBuff[5 + indx] = apdu.Data[indx];
                }
                SendBuffLen = 5 + apdu.bP3;
                RecvBuffLen = 2;
            }
            else
            {
                SendBuffLen = 5;
                RecvBuffLen = 2 + apdu.bP3;
            }


            /*
             *  struct SCARD_IO_REQUEST {
             *      DWORD dwProtocol;       Protocol identifier
                    DWORD cbPciLength;      Protocol Control Inf Length

            */
            ModWinsCard.SCARD_IO_REQUEST pioSendPci;

            // Protocol is the protocol negotiated by SCardConnect.
            pioSendPci.dwProtocol = Protocol;
            // 8 is the size of the two DWORD fields shown above. The same struct is also passed as
            // the receive PCI.
            pioSendPci.cbPciLength = 8;

            // SendBuff[0] and RecvBuff[0] are passed by ref as the start of each buffer.
            // RecvBuffLen goes in as the size expected and comes back as the size received.
            retcode = ModWinsCard.SCardTransmit(hCard, ref pioSendPci,
                ref SendBuff[0], SendBuffLen, ref pioSendPci, ref RecvBuff[0], ref RecvBuffLen);

            // The result is only logged here, and callers read retcode to decide. The card's own
            // status bytes are logged and kept in sTemp but not examined.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR: SCardTransmit Error!", CLoggerNamespace.CLogger.COMM);
            }
            else
            {
                CLoggerNamespace.CLogger.Append("SCardTransmit OK...", CLoggerNamespace.CLogger.COMM);
            }

            // Logging runs even after a failed transmit. sTemp first holds the send hex, then is
            // replaced by the receive hex, so after the call it holds the reply, for example " 12
            // 34".
            sTemp = "";
            indx = 0;
            while (indx < SendBuffLen) { sTemp = sTemp + " " + String.Format("{0:X2}", SendBuff[indx]); indx = indx + 1; }
            CLoggerNamespace.CLogger.Append("Send Buffer: " + sTemp, CLoggerNamespace.CLogger.COMM);

            sTemp = "";
            indx = 0;
            while (indx < RecvBuffLen) { sTemp = sTemp + " " + String.Format("{0:X2}", RecvBuff[indx]); indx = indx + 1; }
            CLoggerNamespace.CLogger.Append("Receive Buffer: " + sTemp, CLoggerNamespace.CLogger.COMM);


            // For a read, copies P3 + 2 bytes (data then status) from RecvBuff into apdu.Data,
            // whatever length was received. LeerDatos reads RecvBuff directly instead.
            if (!apdu.IsSend)
            {
                for (indx = 0; indx < (apdu.bP3 + 2); indx++)
                {
                    apdu.Data[indx] = RecvBuff[indx];

                }
            }
        }





        
        // This routine is used to selects the transparent file to read/write
        private void SelectFile(byte HiAddr, byte LoAddr)
        {
            // Sends 80 A4 00 00 02 HiAddr LoAddr, which for file 1 is 80 A4 00 00 02 AA 11. It
            // also points apdu.Data at array, which later writeRecord calls rely on.
            apdu.Data = array;
            apdu.bCLA = 0x80;
            apdu.bINS = 0xA4;
            apdu.bP1 = 0x00;
            apdu.bP2 = 0x00;
            apdu.bP3 = 0x02;

            apdu.Data[0] = HiAddr;
            apdu.Data[1] = LoAddr;
            apdu.IsSend = true;
            PerformTransmitAPDU(ref apdu);
        }





        //--Metodo para Convertir a Ascii un caracter String ...UTILIZADO 
        //--EN ESCRIBIR DATOS...
        //Devuelve un int
        public int Asc(String character)
        {
            // Returns the ASCII code of a one-character string, so "A" gives 65. Any other length
            // logs and throws, and a null argument throws when Length is read.
            if (character.Length == 1)
            {
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                return asciiEncoding.GetBytes(character)[0];
            }
            else
            {
                CLoggerNamespace.CLogger.Append("Asc(...): Character is not valid.", CLoggerNamespace.CLogger.COMM);
                throw new System.Exception("Character is not valid.");
            }
        }






        //--        Metodo para Convertir a HEXA el string que entra pot rotuina que usa el comando pot convertir -->>ESTA DESCONTINUAD
        public byte HexStringToByte(string hexByte)
        {
            // Parses hex digits in either case, so "1f" gives 31. A value above FF throws
            // OverflowException, and a "0x" prefix is rejected because HexNumber does not accept
            // it.
            return byte.Parse(hexByte, System.Globalization.NumberStyles.HexNumber);
        }






        //--Metodo para convertir un Chr en un String --UTILIZADO EN LECTURA
        private char Chr(int i)
        {
            // Turns a code from 0 to 65535 into the char with that code. LeerDatos passes bytes,
            // so its values stay in 0 to 255.
            return System.Convert.ToChar(i);
        }


        //Leo Datos de tarjeta...
        public string LeerDatos(int inFileSelector)
        {
            // Needs a connected card and an open transaction. It uses the same file table as
            // escribirDatos, selects the file, reads dataLen bytes from record 0 and returns them
            // as text, or "ERROR" if either transmit fails. An unknown selector reuses the file an
            // earlier call set.
            int indx;
            

            //--Elijo Archivos para leer...


            if (inFileSelector == 1)
            {
                HiAddr = 0xAA;//170 en decimal
                LoAddr = 17;
                dataLen = 10;
            }
            if (inFileSelector == 2)
            {
                HiAddr = 0xBB;//187 en decimal
                LoAddr = 34;
                dataLen = 16;
            }
            if (inFileSelector == 3)
            {
                HiAddr = 0xCC;//204 en decimal
                LoAddr = 51;
                dataLen = 32;
            }
            if (inFileSelector == 4)
            {
                HiAddr = 0xDD;//221 en decimal
                LoAddr = 68;
                dataLen = 64;
            }




            //Seleccion de Archivo en la Tarjeta

            SelectFile(HiAddr, LoAddr);
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return "ERROR";
            }


            //Leo el archivo en tarjeta
            readRecord(0x0, dataLen);
            // readRecord leaves the data in RecvBuff, followed by the two status bytes.
            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return "ERROR";
            }


            //******SI TODO SALIO BIEN ARMO UN STRING FINAL Y LO MANDO A PANTALLA Y TERMINO UN CARACTER DISTINTO DE 0
            tmpStr = "";            
            indx = 0;
            // Reads RecvBuff up to the first zero byte or the end of the record, before the
            // status bytes.
            while (indx < dataLen && RecvBuff[indx] != 0)
            {
                // Each byte becomes the char with the same code, so 41 42 00 gives "AB". Bytes
                // above 127 come back as chars U+0080 to U+00FF.
                tmpStr = tmpStr + Chr(RecvBuff[indx]);
                indx = indx + 1;
            }



            //Muestro Datos Leidos...
            CLoggerNamespace.CLogger.Append("Datos Leidos:" + tmpStr, CLoggerNamespace.CLogger.COMM);

            return tmpStr;
        }




        //Metodo de lectura
        //RecNo: is the offset of the current record from the start of the file, Offset range 0-255, "0xFF" can refer to the last record of file
        //Lendth of data to read
        private void readRecord(byte RecNo, byte dataLen)
        {
            // Sends 80 B2 RecNo 00 dataLen as a read (IsSend false), so PerformTransmitAPDU
            // expects dataLen + 2 bytes and copies them into array. dataLen must stay at or below
            // 254 for that copy to fit.
            apdu.Data = array;
            apdu.bCLA = 0x80;
            apdu.bINS = 0xB2;
            apdu.bP1 = RecNo;
            apdu.bP2 = 0x00;
            apdu.bP3 = dataLen;
            apdu.IsSend = false;
            PerformTransmitAPDU(ref apdu);
        }



        //************************************************************
        //Metodo que realiza los comandos que le da el formato a la tarjeta
        //************************************************************
        public Boolean DarFormato(byte[] byFormatoICCode, byte byCodeNo)
        {
            // Needs a connected card and an open transaction. It submits the IC code, selects FF
            // 02 and writes 00 00 03 00, then selects FF 04, submits the code again and writes
            // three six-byte records, numbers 0 to 2, for user files AA 11, BB 22 and CC 33. The
            // first failed transmit stops the method, and earlier writes stay on the card.
            CLoggerNamespace.CLogger.Append("Submit Code", CLoggerNamespace.CLogger.COMM);
            SubmitIC(byFormatoICCode, byCodeNo);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            CLoggerNamespace.CLogger.Append("Select FF 02", CLoggerNamespace.CLogger.COMM);
            SelectFile(0xFF, 0x02);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }

            tmpArray[0] = 0x00;
            tmpArray[1] = 0x00;
            tmpArray[2] = 0x03;
            tmpArray[3] = 0x00;
            // With caseType 0, writeRecord sends one write of the four bytes just set in tmpArray.
            writeRecord(0, 0, 0x04, 0x04, ref tmpArray);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            /*
            *	User File 0x AA 11 is defined
            */
            CLoggerNamespace.CLogger.Append("Select FF 04", CLoggerNamespace.CLogger.COMM);
            SelectFile(0xFF, 0x04);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            CLoggerNamespace.CLogger.Append("Submit Code", CLoggerNamespace.CLogger.COMM);
            // The code is submitted again after selecting FF 04, before the file records are
            // written.
            SubmitIC(byFormatoICCode, byCodeNo);


            if (retcode != ModWinsCard.SCARD_S_SUCCESS) // ERROR Card return
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }


            // Record layout as built here: byte 0 is the file's record length (0x0A = 10, matching
            // file 1 in escribirDatos and LeerDatos), byte 1 differs per file, bytes 2 and 3 are
            // zero, and bytes 4 and 5 are the file ID. P3 = 6, so six bytes are sent.
            tmpArray[0] = 0x0A;
            tmpArray[1] = 0x03;
            tmpArray[2] = 0x00;
            tmpArray[3] = 0x00;
            //0xAA file selector
            //See p46 of CLC54AP_DLB2 datasheet
            tmpArray[4] = (byte) Convert.ToInt32("AA",16); 
            tmpArray[5] = (byte) Convert.ToInt32("11", 16);
            tmpArray[6] = 0x00;


            writeRecord(0, 0, 0x06, 0x06, ref tmpArray);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            /*
            *	User File 0x BB 22 is defined
            */
            tmpArray[0] = 0x10;
            // Record 1 gives length 0x10 = 16 for file BB 22, the file 2 length used when reading
            // and writing.
            tmpArray[1] = 0x02;
            tmpArray[2] = 0x00;
            tmpArray[3] = 0x00;
            //0xBB file selector
            tmpArray[4] = (byte)Convert.ToInt32("BB", 16);//0xBB
            tmpArray[5] = (byte)Convert.ToInt32("22", 16);//0x22
            tmpArray[6] = 0x00;

            // The second argument is RecNo, sent as P1, so the three records go to numbers 0, 1
            // and 2.
            writeRecord(0, 1, 0x06, 0x06, ref tmpArray);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }



            /* User File 0x CC 33 is defined
            */
            CLoggerNamespace.CLogger.Append("User File BB 22 is defined", CLoggerNamespace.CLogger.COMM);
            // Record 2 gives length 0x20 = 32 for file CC 33, the file 3 length.
            tmpArray[0] = 0x20;
            tmpArray[1] = 0x04;
            tmpArray[2] = 0x00;
            tmpArray[3] = 0x00;
            //0xCC file selector
            tmpArray[4] = (byte)Convert.ToInt32("CC", 16);//0xCC
            tmpArray[5] = (byte)Convert.ToInt32("33", 16);//0x33
            tmpArray[6] = 0x00;


            writeRecord(0, 2, 0x06, 0x06, ref tmpArray);

            if (retcode != ModWinsCard.SCARD_S_SUCCESS)
            {
                CLoggerNamespace.CLogger.Append("ERROR Card UNSUCCESS", CLoggerNamespace.CLogger.COMM);
                return false;
            }
            return true;
        }







        //-----------------
        //Metodo para sumitir codigo IC a la tarjeta
        //-----------------
        private void SubmitIC(byte[] byICCode,byte byCodeNo)
        {

            // Sends 80 20 byCodeNo 00 08, followed by the first eight bytes of byICCode. A shorter
            // array throws IndexOutOfRangeException. retcode reports only whether the exchange
            // with the reader worked.
            apdu.Data = array;
            apdu.bCLA = 0x80;
            apdu.bINS = 0x20;
            apdu.bP1 = byCodeNo;
            apdu.bP2 = 0x00;
            apdu.bP3 = 0x08;


            apdu.Data[0] = byICCode[0];
            apdu.Data[1] = byICCode[1];
            apdu.Data[2] = byICCode[2];
            apdu.Data[3] = byICCode[3];
            apdu.Data[4] = byICCode[4];
            apdu.Data[5] = byICCode[5];
            apdu.Data[6] = byICCode[6];
            apdu.Data[7] = byICCode[7];
            apdu.IsSend = true;
            CLoggerNamespace.CLogger.Append("Submit IC", CLoggerNamespace.CLogger.COMM);
            PerformTransmitAPDU(ref apdu);
        }



        //----------Metodo para guardar el log----------//
        public void EscribirLog(String strLine)
        {
            // Appends an entry to a text file for the current date in the fixed directory,
            // creating the directory and file when missing. Each entry is four lines: DateTime.Now
            // in the current culture, ": ", strLine, and an empty line.
            System.IO.StreamWriter sw;
            String todayString = DateTime.Today.ToString("yyyy-MM-dd");
            string rutaDirectorio = @"C:\Desarrollo\DLL lectora\Log";
            //si aun no existe la carpeta log en el directorio
            if (System.IO.Directory.Exists(rutaDirectorio) == false)
            {
                //crea la carpeta en el directorio
                System.IO.Directory.CreateDirectory(rutaDirectorio);

            }
            //Verifica si existe el archivo en la carpeta de log
            if (System.IO.File.Exists(rutaDirectorio + @"\logfile" + todayString + ".txt") == false)
                //si no existe lo crea y lo devuelve como StreamWriter
                sw = new System.IO.StreamWriter(rutaDirectorio + @"\logfile" + todayString + ".txt");
            else
                //si existe almacenar como se apunta al final del archivo		      
                sw = System.IO.File.AppendText(rutaDirectorio + @"\logfile" + todayString + ".txt");
            //Escribe un txt con extenion .txt echo en el formato (fecha,hora)
            sw.WriteLine(DateTime.Now);
            sw.WriteLine(": ");
            //Escribe el String que le entra
            sw.WriteLine(strLine);
            sw.WriteLine();
            sw.Close();
        }





        //Metodo para establecer contexto, es requerida la dependecias del Servicio de Tarjetas.............
        public Boolean establecerContexto()
        {
            
            // Opens a context in user scope and stores its handle in hContext, overwriting any
            // earlier one. Every later step of the operation uses that handle.
            ReaderCount = 255;
            retCode = ModWinsCard.SCardEstablishContext(ModWinsCard.SCARD_SCOPE_USER, 0, 0, ref hContext);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return false;
            else
                return true;
        }






        //Metodo para listar Lectoras conetadas y no conectadas al servicio de la computadora
        public string listarLectoras()
        {
            // sReaderList, sReaderGroup and ReaderCount are locals that hide the fields of the
            // same names, so those fields are left untouched.
            string sReaderList = Convert.ToChar(0).ToString();
            string sReaderGroup = Convert.ToChar(0).ToString();
            int ReaderCount = -1;

            retCode = ModWinsCard.SCardListReaders(hContext, sReaderGroup, ref sReaderList, ref ReaderCount);

            // _strLectora is assigned before the result is checked, so it changes even when the
            // call fails.
            _strLectora = sReaderList;

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return "ERROR";
            }
            // Returns the list string itself. Callers compare it with the literal "ERROR" to
            // detect failure.
            return sReaderList;
        }




        //Metodo para realizar la conexion con la lectora
        public Boolean conectar()
        {
            //Conectado a la tarjeta
            retCode = ModWinsCard.SCardConnect(hContext, _strLectora, ModWinsCard.SCARD_SHARE_EXCLUSIVE, ModWinsCard.SCARD_PROTOCOL_T0 | ModWinsCard.SCARD_PROTOCOL_T1, ref hCard, ref Protocol);
            // SCardConnect ran in exclusive mode, so no other application can connect to the card
            // until desconectar. Protocol now holds whichever of T0 or T1 was negotiated, and the
            // reader used was the one named in _strLectora, which needs listarLectoras first.
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return false;
            else return true;

        }




        //Metodo comenzar transaccion
        public Boolean comenzarTransaccion()
        {
            // Locks the card for hCard until terminarTransaccion. It needs a successful conectar
            // first.
            retCode = ModWinsCard.SCardBeginTransaction(hCard);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return false;
            else return true;
        }





        //Metodo leer ATR
        public string leerATR()
        {
            
            // Works on the current hCard, so it needs conectar first. It returns the ATR as
            // uppercase hex, two digits per byte, or "ERROR" if SCardStatus fails.
            int pcchLen;
            byte[] pbAtr = new byte[32];
            int cch = 32;
            int state = 0;
            int len = 0;

            // pbAtr holds the 32 bytes that cch says. cch is then the ATR's length, the loop bound.
            retCode = ModWinsCard.SCardStatus(hCard, _strLectora, ref len, ref state, ref Protocol, ref pbAtr[0], ref cch);

            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return "ERROR";


            tmpStr = "";
            pcchLen = 0; // Byte Length
            while (pcchLen < cch)
            {

                // The {0:x2} format gives lowercase digits, hence ToUpper, so a byte 0x3b becomes
                // "3B".
                tmpStr += String.Format("{0:x2}", pbAtr[pcchLen]).ToUpper();
                
                pcchLen++;
            }
            return tmpStr;
        }







        //Metodo terminar transaccion
        public Boolean terminarTransaccion()
        {
            // SCARD_LEAVE_CARD ends the lock without resetting or powering down the card.
            retCode = ModWinsCard.SCardEndTransaction(hCard, ModWinsCard.SCARD_LEAVE_CARD);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
            {
                return false;
            }
            return true;
        }








        //Metodo para desconectar la lectora
        public Boolean desconectar()
        {
            // SCARD_UNPOWER_CARD powers the card down on disconnect, so the next conectar finds it
            // powered up anew.
            retCode = ModWinsCard.SCardDisconnect(hCard, ModWinsCard.SCARD_UNPOWER_CARD);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return false;
            else return true;
        }







        //Metodo para soltar el Contexto
        public Boolean soltarContexto()
        {
            // Releases hContext. It must come after desconectar, as the last step of each
            // operation.
            retCode = ModWinsCard.SCardReleaseContext(hContext);
            if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                return false;
            else return true;

        }

    }
}

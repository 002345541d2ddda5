/*
 * Declares a contract of parameterless and string-taking members that return strings or booleans;
 * it holds no state and fixes no call order, so implementers decide each result's meaning.
 */
using System;

namespace ANamespace
{
    public interface IHSCard
    {
        String SName();

        String identificarTarjeta();

        /// <summary>
        /// Takes the same kind of input as escribirDatos but returns a string instead of a boolean.
        /// </summary>
        String escribirenTarjeta(String strDatosToW);

        Boolean escribirDatos(String strDatosToW);

        String LeerEnTarjeta();

        String LeerDatos();
         
         Boolean DarFormato();
         String DarFormatoenTarjeta();

         String listarLectoras();
         Boolean conectar();
         Boolean comenzarTransaccion();
         String leerATR();
         Boolean establecerContexto();

         Boolean terminarTransaccion();
         Boolean desconectar();
         Boolean soltarContexto();
    }
}

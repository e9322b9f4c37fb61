using System;

namespace KBiGruimBD
{
    /// <summary>
    /// Interfaz API pública de Gruim
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("235EEBE7-4452-48C0-B486-FFEE073DBFE6")]
    public interface IKBiGruim
    {
        /// <summary>
        /// Envio al server los parámetros de DCOM
        /// </summary>
        /// <param name="pStServidor">String;Entrada;Servidor y puerto (host:puerto)</param>
        /// <param name="pStServicio">String;Entrada;Nombre del servicio</param>
        void Set_Appserver(string pStServidor, string pStServicio);

        /// <summary>
        /// Realiza Login en la ejecución de un Programa.
        /// </summary>
        /// <param name="p_data_in">Variant;Entrada;Datos de Entrada:Cod.Hash,Ini.Programa,Fin.Programa,Ini.Sesión</param>
        /// <param name="p_data_out">Variant;Salida;Datos de Salida:-Login, la fecha endonde termina el programa-</param>
        /// <param name="p_txtError">Variant;Salida;Texto de Error</param>
        /// <returns>Integer;Boolean:1(si hay error) / 0:Procesado</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Sirve para ejecutar las funciones específicas que realiza la clase en la capa de base de datos.
        /// Generalmente resuelve los contextos
        /// </summary>
        /// <param name="pDataIN">Variant;Entrada;Array de Elementos llave = valor</param>
        /// <param name="pDataOUT">Variant;Salida;Array de Elementos llave = valor</param>
        /// <returns>Integer;Booleano:0(error) | 1(procesado)</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Arroja la fecha del servidor.
        /// </summary>
        /// <returns>Date;Fecha del Servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza los datos de salida de un programa.
        /// </summary>
        /// <param name="pStCodProg">String;Entrada;Código del Programa</param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Arroja path del programa que pasa como parámetro.
        /// </summary>
        /// <param name="pArrPrograma">Array;Entrada;Array con CodigoPrograma</param>
        /// <param name="pStParams">String;Entrada;</param>
        /// <param name="pStTipUsua">String;Entrada;</param>
        /// <param name="pStCodUsua">String;Entrada;</param>
        /// <param name="pDataOUT">Array;Salida;Devuelve un array de objetos en donde la primera posición contiene el path.</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Ejecuta un RMT de manera asíncrona.
        /// </summary>
        /// <param name="pDataIN">DataIN</param>
        /// <returns>int;BOOLEANO:1(Error)|0(Procesado)</returns>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Hace cambio de empresa.
        /// </summary>
        /// <param name="pDataIN">object;Entrada;Codigo de la empresa</param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Servicio que asigna datos especiales a la clase de base de datos.
        /// Cada rutina de SQL Server en la clase de base de datos maneja nombres específicos con un contexto.
        /// </summary>
        /// <param name="pDataIN">Variant;Entrada;Array de Elementos llave = valor</param>
        /// <param name="pDataOUT">Variant;Salida;Array de Elementos llave = valor</param>
        /// <param name="pStError">Atring;Salida;Descripción de Error</param>
        /// <returns>Integer;Booleano:1(error)|0(procesado)</returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);   
    }
}

/*
 * Exposes a WCF service to COM clients through a single proxy object whose methods forward their
 * arguments over one shared channel held in com. The caller must first call Set_Appserver to build
 * the channel, then ProgramLogin, which also saves its input. When a CommunicationException hits
 * AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest
 * or EjecutarSQL, they call InicializaServer to rebuild the channel and replay that login, then
 * send the request once more. Inside the try blocks, other errors are rethrown as COMException,
 * except that ProgramLogin reports communication and timeout failures through its return value.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KBiGruimBD
{
    #region Class
    /// <summary>
    /// AutoDual exposes the class's own members as a dual COM interface next to IKBiGruim, and the
    /// ProgId lets COM clients create it by that name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("6B4A97DC-3837-496A-8F21-DCF0990D07E0")]
    [System.Runtime.InteropServices.ProgId("KBiGruimBD.KBiGruim")]
    public class KBiGruim : IKBiGruim, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This is the one channel shared by every forwarding method. It stays null until
        /// Set_Appserver runs, and Set_Appserver and Dispose are the only places that replace or
        /// close it.
        /// </summary>
        ServiceReference.IKBiGruimWCF com = null;
        /// <summary>
        /// This is the last input given to ProgramLogin. InicializaServer sends it again so that a
        /// rebuilt channel gets a fresh login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and error text of a replayed login. g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// These hold the arguments of the last Set_Appserver call, so that InicializaServer can
        /// open a new channel to the same endpoint.
        /// </summary>
        private string g_Servidor;
        private string g_Servicio;
        /// <summary>
        /// This inactivity notice is appended to the exception type name when a call fails with a
        /// timeout or, in several methods, a communication error.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";



        /// <summary>
        /// COM needs a public parameterless constructor to create the object by ProgId. No channel
        /// exists until the caller runs Set_Appserver.
        /// </summary>
        public KBiGruim()
        { }

        /// <summary>
        /// The order matters here: Set_Appserver first replaces the channel, then ProgramLogin logs
        /// in again on it. The contract requires a session, so a new channel has to be logged in
        /// again before the retried request is sent.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            // ProgramLogin returns 1 for a failed login, including a communication or timeout
            // error, which it turns into that result. Throwing here keeps the caller from retrying
            // on a channel with no login.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// These methods come from Midas.IAppServer and are passed through as they are.
        /// Reconnecting and resending happen only after a communication error, not after a timeout.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                // A null result is replaced by DBNull.Value so that COM interop passes a Null
                // variant instead of an Empty one.
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Any exception raised by InicializaServer or by the second call leaves the method
                // unchanged, because the sibling catch clauses do not handle exceptions thrown
                // inside a catch block.
                InicializaServer();
                var xObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return xObj == null ? DBNull.Value : xObj;

            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string, and a DBNull Params becomes an empty
            // string that is then wrapped as a one-element array.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] xParams;
            // The WCF operation takes Params as object[]. An array is passed as it is, and any
            // single value is wrapped. For example, Params = 5 is sent as {5}.
            if (Params is object[])
            {
                xParams = (object[])Params;
            }
            else
            {
                xParams = new object[1];
                xParams[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                // After the call the caller's Params is set to an empty string. Whatever the
                // server wrote back into xParams is not returned.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {

                InicializaServer();
                var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                Params = "";
                return obj;

            }
            catch (TimeoutException)
            {

                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here also leads to a reconnect
                // and one more attempt with the same arguments.
                InicializaServer();
                var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] xData;

            // This cast runs before the try block. Data that is neither DBNull nor object[] raises
            // an InvalidCastException that is not wrapped in a COMException.
            if (!(Data is DBNull))
            {                
                xData = (object[])Data;
            }
            else
            {
                // A DBNull Data is sent as a one-element array holding an empty string.
                xData = new object[1];
                xData[0] = "";                
            }

            try
            {
                return com.AS_DataRequest(ProviderName, xData);                
            }            
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Hay que inicializar Server
                InicializaServer();
                //Hay que volver a recuperar los datos
                return com.AS_DataRequest(ProviderName, xData);                
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A communication error leads to one reconnect and one retry. Timeouts and every other
        /// failure become a COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Hay que inicializar Server
                InicializaServer();
                //Hay que volver a recuperar los datos
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The retry after a reconnect passes the same OwnerData reference. A value written by the
        /// failed attempt would therefore be carried into the second call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Hay que inicializar Server
                InicializaServer();
                //Hay que volver a recuperar los datos
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This follows the same reconnect-once rule as AS_GetParams, and Row is forwarded without
        /// any conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {

                //Hay que inicializar Server
                InicializaServer();
                //Hay que volver a recuperar los datos
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// In this method a communication error does not trigger a reconnect. It is reported only
        /// as a COMException with the exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The result code from the server is returned unchanged, and InicializaServer treats 1 as
        /// a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Guardo datos para poder inicializar el server
                g_data_in = p_data_in;

                // The input is stored before this cast, so a value that is not object[] is still
                // kept for later replays. The cast failure itself ends in the last catch as a
                // COMException carrying only its message.
                object[] xParm = (object[])p_data_in;
                object[] mParm;
                int iRes = com.ProgramLogin(xParm, out mParm, out p_txtError);
                p_data_out = mParm;
                return iRes;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // On a communication or timeout failure nothing is thrown. The method returns 1
                // with p_data_out set to 0 and the exception text in p_txtError, so InicializaServer
                // reports the failed login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Errors other than faults, communication and timeouts also end up here, such as a
                // null com when Set_Appserver has not been called.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] xParm;
            // A DBNull input is sent as a one-element array holding an empty string. Any other
            // value must be object[], and this cast runs outside the try block.
            if (pDataIN is DBNull)
            {
                xParm = new object[1];
                xParm[0] = "";
            }
            else
            {
                xParm = (object[])pDataIN;
            }

            try
            {

                object[] mParm;
                int iRes = com.Generic(xParm, out mParm);
                pDataOUT = mParm;
                return iRes;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The server's date is returned as the WCF reply delivers it. The COM messages here
        /// separate the type name from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This call is forwarded once. A failure becomes a COMException and the channel is not
        /// rebuilt.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The first parameter must be an object[]. Any other value fails this cast and
                // ends in the last catch as a COMException.
                object[] xParams = (object[])pArrPrograma;
                object[] mParams;
                com.BuscarPathProgramaArreglo(xParams, pStParams, pStTipUsua, pStCodUsua, out mParams);
                pDataOUT = mParams;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// METODO QUE REALIZA UN RMT
        /// </summary>
        /// <param name="pDataIN">ARRAY DE OBJETOS</param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast and the call share the try block. A non-array input is reported as an
                // InvalidCastException inside a COMException.
                object[] xParams = (object[])pDataIN;
                return com.GenerarRMT(xParams);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The company data must arrive as object[]. No reconnect is attempted, so a broken
                // channel is only reported.
                object[] xParams = (object[])pDataIN;
                com.AsignaEmpresa(xParams);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] xParams = (object[])pDataIN;
                object[] mParams;
                // pStError is assigned only by the server reply. On the paths that throw, COM
                // callers get only the exception.
                int iResult = com.EjecutarSQL(xParams, out mParams, out pStError);
                pDataOUT = mParams;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the first xParams belongs to the try block's
                // scope. The statement is then sent once more on the channel rebuilt by
                // InicializaServer.
                object[] xParams = (object[])pDataIN;
                object[] mParams;
                int iRes = com.EjecutarSQL(xParams, out mParams, out pStError);
                pDataOUT = mParams;
                return iRes;

            }
            catch (TimeoutException ex)
            {
                // The server may have executed the statement already, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The two values are kept for InicializaServer. The com field is replaced by a new channel
        /// on every call, after the previous one is aborted.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;
            // Abort is used rather than Close, since the old channel may already be faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel is cast to IClientChannel in Dispose and here, so ServiceWrapper
            // must return a proxy that implements IClientChannel.
            com = new KactusDiscovery.ServiceWrapper<KBiGruimBD.ServiceReference.IKBiGruimWCF>(pStServidor, pStServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted and any other
        /// channel is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
    #endregion
}

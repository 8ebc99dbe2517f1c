/*
 * Exposes a service client to COM callers: KAcRptGP implements the Midas.IAppServer members and
 * the IKAcRptGP operations by forwarding each call to a WCF channel typed by
 * ServiceReference.IKAcRptGPWCF. Set_Appserver must run first to create the channel, and
 * ProgramLogin should follow, because its stored input and the stored server and port let
 * InicializaServer rebuild the channel and log in again. Incoming COM values are reshaped before
 * forwarding: DBNull usually becomes a one-element array holding an empty string, and other values
 * are cast to object[]. Server faults surface as COMException with the fault message, and several
 * calls reconnect and retry once after a communication failure. Dispose closes the channel, or
 * aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KAcRptGPBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AA0930FF-7593-46B1-868D-46B91F393E6D")]
    [ProgId("KAcRptGPBD.KAcRptGP")]

    public class KAcRptGP : IKAcRptGP, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced wholesale by Set_Appserver, so a reconnect swaps in a new channel; the old one
        /// is aborted there.
        /// </summary>
        private ServiceReference.IKAcRptGPWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer after a reconnect; it
        /// is null until the first login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; an int in g_data_out marks a
        /// connection failure during that login.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Last address given to Set_Appserver, reused to build the replacement channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// On a communication fault this reconnects, logs in again and retries once; a second
        /// failure inside the catch propagates uncaught by these handlers. A timeout is reported
        /// with the fixed inactivity text.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado, resultadoComunicacion;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant instead of Empty.
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // above the next one; otherwise a fault raised by the server would trigger a
                // reconnect and a resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultadoComunicacion = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultadoComunicacion == null ? DBNull.Value : resultadoComunicacion;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the update already, so it is not sent again.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                // This also catches the NullReferenceException raised when com is still null
                // because Set_Appserver was never called.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null) CommandText = "";
            if (Params == DBNull.Value) Params = "";


            object[] arrParams  ;
            // An object[] is forwarded as is; any other value is wrapped in a one-element array,
            // so Params = 5 becomes {5} and a DBNull Params, already turned into "" above, becomes
            // {""}.
            if (Params is object[] && !(Params == DBNull.Value))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object objTemp;
            try
            {
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params comes back as an empty string; whatever the server wrote
                // into arrParams is discarded.
                Params = "";
                return objTemp;
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objTemp;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and reissues the request
                // once.
                InicializaServer();
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objTemp;
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] arrParams;
            // Any value other than DBNull must already be an object[]; this cast runs outside the
            // try, so a mismatch escapes as InvalidCastException rather than COMException.
            if (!(Data == DBNull.Value ))
            
                arrParams = (object[])Data;

            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                arrParams = new object[1];
                arrParams[0] = "";
            }

            

            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);

            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);

            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }

            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, like the other AS_ read calls; an exception from
                // the retry is not caught by these handlers.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                // A dropped connection is not retried here and surfaces with only its message,
                // without the type prefix used elsewhere.
                throw new COMException(Err.Message);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call and before the cast, so even a login that fails is what
                // InicializaServer replays later.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last handler turns into
                // a COMException carrying only the message.
                object[] p_data_in_temp = (object[])p_data_in;
                object[] p_data_out_temp;
                int lint_resultado = com.ProgramLogin(p_data_in_temp, out p_data_out_temp, out p_txtError);
                p_data_out = p_data_out_temp;
                return lint_resultado;
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                // Connection loss and timeout are reported instead of thrown: the result is 0,
                // p_data_out is the boxed int 0, and the text is the exception message.
                // InicializaServer relies on this int to tell a failed relogin from a reply, which
                // is an object[] or null.
                p_data_out = 0;
                p_txtError = Err.Message;
                return 0;
            }
            catch (TimeoutException Err)
            {
                p_data_out = 0;
                p_txtError = Err.Message;
                return 0;
            }
            catch (Exception Err)
            {
                throw new COMException(Err.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_temp;
            // DBNull becomes {""}; anything else is cast outside the try, so a non-array escapes
            // as InvalidCastException.
            if (pDataIN == DBNull.Value)
            {
                pDataIN_temp = new object[1];
                pDataIN_temp[0] = "";
            }
            else
            {
                pDataIN_temp = (object[])pDataIN;
            }

            try
            {

                object[] pDataOUT_temp;
                int resultado = com.Generic(pDataIN_temp, out pDataOUT_temp);
                pDataOUT = pDataOUT_temp;
                return resultado;
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                // No reconnect here: a lost connection is reported with the same inactivity text
                // as a timeout.
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + Err.Message);
            }
        }



        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                // These later methods put two spaces between the type name and the text, while the
                // AS_ methods join them directly, for example System.TimeoutException followed at
                // once by the message.
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // The cast is inside the try, so a non-array argument becomes a COMException that
                // begins with System.InvalidCastException.
                object[] pArrPrograma_temp = (object[])pArrPrograma;
                object[] pDataOUT_temp;

                com.BuscarPathProgramaArreglo(pArrPrograma_temp, pStParams, pStTipUsua, pStCodUsua, out  pDataOUT_temp);

                pDataOUT = pDataOUT_temp;
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // Same cast-inside-try handling as BuscarPathProgramaArreglo; a null argument is
                // forwarded as a null array.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                object[] pDataIN_temp = (object[])pDataIN;

                com.AsignaEmpresa(pDataIN_temp);

            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException Err)
            {
                // Only connection and timeout failures use the inactivity text, and no reconnect
                // is attempted.
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }
        }


        /// <summary>
        /// The cast is repeated inside the retry branch because the first one is scoped to the try
        /// block. A timeout is not retried, as the statement may have run already.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIN_temp = (object[])pDataIN;
                object[] pDataOUT_temp;
                int lint_resultado = com.EjecutarSQL(pDataIN_temp, out pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return lint_resultado;
            }
            catch (FaultException Err)
            {
                throw new COMException(Err.Message);
            }
            catch (CommunicationException)
            {
                // If the reconnect or the relogin throws, the statement is not sent a second time.
                InicializaServer();
                object[] pDataIN_temp = (object[])pDataIN;
                object[] pDataOUT_temp;
                int lint_resultado = com.EjecutarSQL(pDataIN_temp, out pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return lint_resultado;
            }
            catch (TimeoutException Err)
            {
                // The server may have run the statement already, so it is not sent again.
                throw new COMException(Err.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Err)
            {
                throw new COMException(Err.GetType().FullName + "  " + Err.Message);
            }
        }

        /// <summary>
        /// Fixed Spanish text asking the user to log in again; for connection and timeout failures
        /// in many methods it takes the place of the exception message.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. It leaves
        /// com null, so calls made before Set_Appserver fail with a NullReferenceException that the
        /// general handlers rewrap.
        /// </summary>
        public KAcRptGP() { }
        
        # region Métodos
        /// <summary>
        /// Rebuilds the channel and repeats the stored login. A login result of 1, or a connection
        /// failure (reported by ProgramLogin as 0 with 0 as its out data), is treated as failure
        /// and raised with the error text. Before the first Set_Appserver and
        /// ProgramLogin the stored values are null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A FaultException or other exception raised during the relogin leaves ProgramLogin as
            // a COMException and propagates from here unchanged.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Inicialización del Servidor APPSERVER
        /// </summary>
        /// <remarks>Inicialización del Servidor APPSERVER</remarks>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            // Abort is used rather than Close because Close throws on a faulted channel, the usual
            // state after a communication failure.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            // The contract requires a session, so a new channel starts a new session; this is why
            // InicializaServer logs in again right after this call.
            com = new ServiceWrapper<ServiceReference.IKAcRptGPWCF>(servidor, puerto).Channel;
        }
        # endregion

        # region Eventos de la interfaz

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            #region Programmer-defined code


            if (com != null)
            {
                // A faulted channel can only be aborted; an open one is closed gracefully so the
                // server can end its session.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
            #endregion
        }

        #endregion

    }
}

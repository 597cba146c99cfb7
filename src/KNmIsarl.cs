/*
 * Exposes a COM-callable object that forwards each call from a COM client to a session-based WCF
 * service through a single channel field. Each method reshapes COM-style arguments, such as DBNull
 * or arrays boxed as object, into the object[] forms the contract expects, calls the channel, and
 * rethrows service faults and other errors as COMException. The caller must run Set_Appserver
 * first, to build the channel and record host and port, and then ProgramLogin, whose input is
 * kept. In several methods a communication failure, and in some a timeout, runs InicializaServer,
 * which rebuilds the channel and replays that login before the call is retried once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;  
using System.Runtime.InteropServices;
using Midas;
using KNmIsarlBD.ServiceReference;
using KactusDiscovery.Discovery;

namespace KNmIsarlBD
{
    /// <summary>
    /// The AutoDual class interface lets COM clients bind to every public member, including the AS_
    /// methods of IAppServer and Dispose, not only those declared in IKNmIsarl.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmIsarlBD.KNmIsarl")]
    [GuidAttribute("42DAE391-FE8D-40E6-8C90-5289AA94143A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmIsarl : IKNmIsarl, IAppServer, IDisposable
    {
        /// <summary>
        /// Current channel to the service. It is null until Set_Appserver runs, and Set_Appserver
        /// and Dispose cast it to IClientChannel to abort, close or read its state.
        /// </summary>
        IAppServerWcf com;
        /// <summary>
        /// Text appended to the exception type name when a timeout or communication failure is
        /// reported without a retry. It tells the user the idle time was exceeded and asks them to
        /// log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can replay the login on a
        /// fresh channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing else here reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from a replayed login; InicializaServer uses it as the COMException message
        /// when that login fails.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_host;
        string g_port;
        /// <summary>
        /// Null results become DBNull.Value so the COM caller receives a null variant rather than
        /// an empty reference.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". Params is
        /// wrapped in a one-element array unless it already is one. For example, DBNull gives {""},
        /// 5 gives {5}, and an object[] is passed through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            object result;
            //formatear el AMP 
            if (CommandText == null)
                CommandText = "";
            //formatear el TABLE
            if (Params is System.DBNull)
                Params = "";
            object[] data;
            if (Params is object[] && !(Params is System.DBNull))
                data = (object[])Params;
            else
            {
                data = new object[1];
                data[0] = Params;
            }
            try
            {
                // After the call, whether the first attempt or the retry, Params is reset to "".
                // The parameters returned by the service in data are not handed back to the COM
                // caller.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// A DBNull argument is sent as {""}. Any other value is cast to object[], and a non-array
        /// fails that cast and is reported as a COMException prefixed with
        /// System.InvalidCastException. objectTM is declared outside the try so the retry can send
        /// the same array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objectTM = null;
            try
            {
                if (!(Data is DBNull))
                    objectTM = (object[])Data;
                else
                {
                    objectTM = new object[1];
                    objectTM[0] = "";
                }
                return com.AS_DataRequest(ProviderName, objectTM);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objectTM);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect and retry on a communication
        /// failure, no retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return  com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never retries. A communication failure is rethrown with its own message, unlike the
        /// other methods, which use the session-expired text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// g_data_in is recorded before the cast, so even a failed or malformed login becomes the
        /// input that InicializaServer replays.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                p_data_out = 0;
                p_txtError = ex1.Message;
                return 0;
            }
            catch (TimeoutException ex2)
            {
                p_data_out = 0;
                p_txtError = ex2.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// The DBNull substitution and the cast happen before the try. A non-array argument
        /// therefore raises InvalidCastException directly, not a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objectTM;
            if (pDataIN is DBNull)
            {
                objectTM = new object[1];
                objectTM[0] = "";
            }
            else
                objectTM = (object[])pDataIN;
            try
            {
                object[] pDataOUTTM;
                int result = com.Generic(objectTM, out pDataOUTTM);
                pDataOUT = pDataOUTTM;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// This method and the others below separate the exception type name from the message with
        /// two spaces, unlike the methods above.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must hold an object[]. Another value fails the cast and is reported as a
        /// COMException naming System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] pDataOUTTM;
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTM);
                pDataOUT = pDataOUTTM;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged; pDataIN must be an object[] as for the
        /// other methods that cast.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, both communication failures and timeouts cause a reconnect and one
        /// resend. The retry repeats the cast because pDataINTM is not assigned in every path that
        /// reaches the handler.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataINTM;
            object[] pDataOUTTM;
            int result;
            try
            {
                pDataINTM = (object[])pDataIN;
                result = com.EjecutarSQL(pDataINTM, out pDataOUTTM, out pStError);
                pDataOUT = pDataOUTTM;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                InicializaServer();
                pDataINTM = (object[])pDataIN;
                result = com.EjecutarSQL(pDataINTM, out pDataOUTTM, out pStError);
                pDataOUT = pDataOUTTM;
                return result;
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                pDataINTM = (object[])pDataIN;
                result = com.EjecutarSQL(pDataINTM, out pDataOUTTM, out pStError);
                pDataOUT = pDataOUTTM;
                return result;
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        /// <summary>
        /// Neither this method nor progreso retries. Both report communication and timeout failures
        /// with the session-expired text.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataOutTM;
                int result = com.procesar((object[])pDataIn, out pDataOutTM, out pStError);
                pDataOut = pDataOutTM;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataOutTM;
                int result = com.progreso((object[])pDataIn, out pDataOutTM, out pStError);
                pDataOut = pDataOutTM;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (Exception ex3)
            {
                throw new COMException(ex3.GetType().FullName + "  " + ex3.Message);
            }
        }
        /// <summary>
        /// Requires that Set_Appserver and ProgramLogin ran earlier, since it replays their stored
        /// host, port and login input. A replayed login returning 1 is treated as failed and raised
        /// with the service's error text. A communication failure inside ProgramLogin returns 0
        /// instead of throwing, so this method does not recurse.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Must be called before any other method. Until then com is null, and a call such as
        /// Generic fails with a NullReferenceException, which is reported as a COMException whose
        /// text starts with System.NullReferenceException.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // Aborts the channel it replaces, which may be broken, so that its session is released.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel replaces the old one, so later calls, retries and Dispose all use
            // it.
            this.com = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Close on a faulted channel would throw, so a faulted channel is aborted and any other is
        /// closed gracefully. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    } 
}

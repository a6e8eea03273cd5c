/*
 * Exposes a session-based WCF application service to COM clients. Each public method turns COM
 * variants into the contract's object[] parameters, forwards the call through com, and converts
 * WCF errors into COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin should follow, because it stores the login data that InicializaServer replays on a
 * fresh channel. Seven methods reconnect after a CommunicationException and send the call once
 * more. On a timeout, AS_GetRecords reconnects and resends, AS_ApplyUpdates and EjecutarSQL
 * reconnect and rethrow, ProgramLogin reports through its out parameters, and the rest rethrow.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace ComBridge
{
    /// <summary>
    /// AutoDual exposes every public member through a generated dual interface, and the fixed Guid
    /// and ProgId are what COM clients use to create the class, so changing either gives clients a
    /// different identity to bind to.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B43B215E-EF79-421A-B644-3D71FC3F888A")]
    [ProgId("KNmIcUcpBD.KNmIcUcp")]
    public class AppServerComWrapper :IAppServerComWrapper,Midas.IAppServer,IDisposable
    {
        /// <summary>
        /// Contract proxy for the current session, null until Set_Appserver runs. A call made
        /// before that fails with a NullReferenceException, which the general catch turns into a
        /// COMException. It is cast to IClientChannel for Abort, Close and State, so the channel
        /// must implement that interface.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Fixed user-facing text appended to the exception type name when a call times out or, in
        /// some methods, loses its connection.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// COM creates the object through this parameterless constructor, so no channel exists
        /// until Set_Appserver is called.
        /// </summary>
        public AppServerComWrapper()
        {
        }

        /// <summary>
        /// Login input kept from the last ProgramLogin so InicializaServer can log in again on a
        /// new channel; it stays null if ProgramLogin was never called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the replayed login's output; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the exception message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port saved by Set_Appserver so InicializaServer can rebuild the same
        /// connection.
        /// </summary>
        private string g_host;
        private string g_port;
        
        /// <summary>
        /// Rebuilds the channel from the saved host and port, then replays the saved login on it.
        /// Only a return of 1 raises. Any other value, including the 0 that ProgramLogin returns
        /// after a communication or timeout error, lets the caller carry on with the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);  
            }
        }

        #region Metodos de la interface
        
        /// <summary>
        /// Replaces the channel. The old one is aborted rather than closed, which ends it at once
        /// whatever its state, and every later call goes through the new one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;
        }

        /// <summary>
        /// Retries once after a connection error. If the retry fails too, the exception leaves that
        /// catch block as a plain WCF exception, because sibling catch clauses do not handle it. After
        /// a timeout it reconnects but does not retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which a COM client receives as a Null
                // variant.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first. A fault means the server replied, so the channel is kept and only the
                // server's message is passed on.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error, such as a NullReferenceException when no channel exists,
                // carries its type name joined directly to its message with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM input for the contract. A null CommandText becomes an empty string, and
        /// Params is always sent as an object[]: a lone value is wrapped in a one-element array,
        /// and DBNull first becomes an empty string. Examples: Params = 5 is sent as {5}, and
        /// Params = DBNull is sent as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object result;
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] objParams;
            if (Params is object[])
                objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to an empty string after the call, so the caller does not get
                // back the array the service returned through objParams.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and reads again. If that retry
                // fails, its exception leaves this catch as it was raised.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;
            // Data must be DBNull or an object[]. DBNull is sent as {""}, and any other value
            // fails the cast before the try, so that error does not become a COMException.
            if (!(Data is DBNull))
                objData = (object[])Data;
            else
            {
                objData = new object[1];
                objData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException ex)
            {
                // A timeout does not reconnect; the channel is left as it is and the caller gets
                // the fixed inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest error handling: it reconnects and sends once more after a
        /// CommunicationException, and it does not retry after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference to both the first attempt and the retry, so the retry
        /// sees whatever value the variable holds at that point.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as it is, with none of the DBNull or array conversion applied to Data
        /// in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The one AS_ method that never reconnects. A lost connection is reported with only the
        /// WCF message, and the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region Interfaz

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so InicializaServer replays it
                // even when this login fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Because the cast is inside the try, a wrong type
                // comes back through the general catch as a COMException.
                object[] objData_in = (object[])p_data_in;
                object[] objData_out;
                int result = com.ProgramLogin(objData_in, out objData_out, out p_txtError);
                p_data_out = objData_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication or timeout error does not throw: the method returns 0, sets
                // p_data_out to 0 and puts the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and any other non-array value fails the cast outside the
        /// try. Connection and timeout errors both end in the fixed inactivity text, with no
        /// reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIN;
            if (pDataIN is DBNull)
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
            {
                objDataIN = (object[])pDataIN;
            }
            try
            {
                object[] objData;
                int result = com.Generic(objDataIN, out objData);
                pDataOUT = objData;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the next four never reconnect, and their error texts put two spaces
        /// between the exception type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a non-array pArrPrograma reaches the caller as a
                // COMException naming InvalidCastException.
                object[] objPrograma = (object[])pArrPrograma;
                object[] objData;
                com.BuscarPathProgramaArreglo(objPrograma, pStParams, pStTipUsua, pStCodUsua, out objData);
                pDataOUT = objData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A wrong input type surfaces as a COMException naming InvalidCastException,
                // because the cast happens inside the try.
                object[] objDataIN = (object[])pDataIN;
                return com.GenerarRMT(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the input must be an object[]; there is no DBNull conversion
                // here.
                object[] objDataIN = (object[])pDataIN;
                com.AsignaEmpresa(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The one custom operation that reconnects. After a CommunicationException it logs in
        /// again and sends the same statement once more; if that fails too, the exception leaves
        /// the catch as it was raised.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            try
            {
                object[] objData = (object[])pDataIN;
                object[] objData_out;
                int result = com.EjecutarSQL(objData, out objData_out, out pStError);
                pDataOUT = objData_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] objData = (object[])pDataIN;
                object[] objData_out;
                int result = com.EjecutarSQL(objData, out objData_out, out pStError);
                pDataOUT = objData_out;
                return result;
            }
            catch (TimeoutException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
         }

        #region IDisposable Members

         public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close throws on a faulted channel;
                // otherwise Close ends the session gracefully.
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
        #endregion
    }
}

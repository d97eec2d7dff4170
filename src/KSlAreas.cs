/*
 * Exposes the service operations to COM clients through one session channel held in com, and turns
 * service exceptions into COMExceptions. Set_Appserver must run first, because every method calls
 * through com and com stays null until then. ProgramLogin should come next: it stores its input in
 * g_data_in, and that lets InicializaServer rebuild the channel and log in again using only the
 * stored fields. Five AS_ methods retry once after that rebuild. An exception from the retry
 * itself is not converted and reaches the caller as thrown. Dispose closes the channel, or aborts
 * it if it has faulted.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KSlAreasBD
{
    /// <summary>
    /// COM-facing proxy over a session-based WCF channel. Most calls map FaultException to a
    /// COMException carrying the service message. For some, a dropped connection or timeout
    /// triggers a reconnect, a replayed login and one retry of the call; writes are not retried
    /// after the reconnect. For the rest it surfaces as a COMException with the fixed inactivity
    /// message.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F1F2DCD9-FF55-4F4C-BE9D-17C950141B16")]
    [ProgId("KSlAreasBD.KSlAreas")]
    public class KSlAreas : IKSlAreas, IAppServer, IDisposable
    {
        private ServiceReference.IKSlAreasWCF com;
        /// <summary>
        /// Appended directly after an exception type name when a connection failure or timeout is
        /// reported, so the caller sees which exception occurred.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the last ProgramLogin call, assigned before the cast so a replay always sends
        /// exactly what the caller sent.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login and are overwritten on each replay. g_data_out
        /// is read only by the int test in InicializaServer, and g_Txterror becomes the message of
        /// the COMException it throws.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, kept so InicializaServer can rebuild the
        /// channel without asking the caller again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Opens no channel, so com stays null until Set_Appserver is called. A call made before
        /// that fails with a NullReferenceException, which the methods whose service call sits
        /// inside their try report as a COMException.
        /// </summary>
        public KSlAreas()
        {
                      
        }

        /// <summary>
        /// Rebuilds the channel and replays the last login. A failed login, or a second connection
        /// failure during the replayed login, throws, so the caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {          
            // Calling Set_Appserver with the stored values aborts the current channel and opens a
            // new one. That new channel has a new session, which is why the login must be sent
            // again.
            Set_Appserver(g_host, g_port);
                      
            // A refused login returns 1; a lost connection returns 0 with 0 as the data out.
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Replaces the channel on every call, and the previous channel is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored before the wrapper is built, so if construction throws, the new values are
            // kept while the old channel stays in use.
            g_host = host;
            g_port = port;

            KactusDiscovery.ServiceWrapper<ServiceReference.IKSlAreasWCF> wrapper = new KactusDiscovery.ServiceWrapper<ServiceReference.IKSlAreasWCF>(host, port);
            // Abort works in any channel state, whereas Close on a faulted channel throws, so the
            // old channel is torn down without waiting on it.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = wrapper.Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay ahead of
            // the others; otherwise service faults would go down the reconnect path.
            // TimeoutException is not a CommunicationException and needs its own catch.
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database null
                // rather than a null reference.
                return (data == null) ? DBNull.Value : data;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The update may already have reached the server, so it is not sent again: the
                // session is rebuilt and the caller gets the inactivity message.
                InicializaServer();
                // The message is the type name and the inactivity text with no separator, for
                // example "System.TimeoutException" followed directly by the text. If
                // InicializaServer throws first, its COMException replaces this one.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            CommandText = CommandText ?? "";
            // A DBNull Params becomes "" and is then wrapped by the next step, so the service
            // receives { "" }.
            Params = (Params is DBNull) ? "" : Params;

            // The service expects object[]; a single value is wrapped, e.g. 5 becomes { 5 }.
            object[] p = (Params is object[]) ? (object[])Params : new object[] { Params };

            object result;
            try
            {
                // p is passed by ref, but whatever the service writes back into it is not copied
                // to the caller. Params is reset to "" instead.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the same p and OwnerData. If it fails, its exception is neither
                // caught nor converted.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // The cast runs outside the try, so a Data that is neither DBNull nor object[] throws
            // InvalidCastException directly instead of a COMException. DBNull is sent as { "" }.
            object[] d = (Data is DBNull) ? new object[] { "" } : (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, d);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only connection failures get a rebuild and one retry here; a timeout goes
                // straight to the inactivity message below.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, d);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);                
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Safe to repeat because it sends no data; the retry's own exceptions are not
                // converted.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);                
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }            
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry passes OwnerData again, which may already hold a value from the failed
                // call.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);                  
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }               
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on the rebuilt session, as in AS_GetParams; timeouts are not
                // retried.
                InicializaServer();
                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);                 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }                            
        }        

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A connection failure is reported with only its own message, and no rebuild is
                // attempted. The channel stays as it is until another method rebuilds it or
                // Set_Appserver is called again.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);                   
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }             
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out System.String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // The cast sits inside the try, so a non-array input reaches the caller as a
                // COMException from the last catch.
                object[] d = (object[])p_data_in;

                object[] pDataOUT;
                // InicializaServer reads a result of 1 as a refused login.
                int result = com.ProgramLogin(d, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            } 
            catch (CommunicationException e)
            {
                // Connection failures and timeouts are returned as 0 with the error text instead
                // of throwing; InicializaServer knows them by the data out of 0.
                p_data_out = 0;
                // p_txtError carries the exception text, which InicializaServer then uses as the
                // message of the COMException it throws.
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull is sent as { "" }. Because this cast is outside the try, any other non-array
            // input throws InvalidCastException unconverted.
            object[] d = (pDataIN is DBNull) ? new object[] { "" } : (object[])pDataIN;

            try
            {
                object[] outDatos;
                int result = com.Generic(d, out outDatos);
                pDataOUT = outDatos;
                return result;
            }
            catch (FaultException e)
            {                
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {                
                // Neither a connection failure nor a timeout rebuilds the session here; both end
                // as the inactivity message.
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (TimeoutException e)
            {                
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }



        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From this method on, two spaces separate the type name from the message, unlike
                // the AS_ methods, which use none.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            } 
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a wrong input type becomes a COMException with
                // the InvalidCastException type name and message.
                object[] d = (object[])pArrPrograma;

                object[] outDatos;
                com.BuscarPathProgramaArreglo(d, pStParams, pStTipUsua, pStCodUsua, out outDatos);
                pDataOUT = outDatos;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The returned int is passed through unchanged; no reconnect is attempted on
                // failure.
                object[] d = (object[])pDataIN;

                return com.GenerarRMT(d);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The call has no result, so a failure is known only from the COMException.
                object[] d = (object[])pDataIN;
                com.AsignaEmpresa(d);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] d = (object[])pDataIN;

                object[] outDatos;
                // pStError is filled only by the service. On any exception this method throws
                // rather than returning, so the caller never reads it.
                int result = com.EjecutarSQL(d, out outDatos, out pStError);
                pDataOUT = outDatos;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The statement may already have run on the server, so it is not sent again: the
                // session is rebuilt and the caller gets the inactivity message.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                // A timeout also rebuilds the session and does not resend the statement.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Dispose leaves com set, so a later call goes through the closed channel.
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead and
                // any other state is closed normally.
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

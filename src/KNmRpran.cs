/*
 * Exposes a COM class that passes each call through to a session-based WCF service channel and
 * turns the COM variants it receives (DBNull, single values, arrays) into the object arrays the
 * service contract expects. Set_Appserver must run first to build the channel, and ProgramLogin
 * records the login payload so the session can be rebuilt later. When the channel fails,
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect, replay the login and retry once on
 * either a communication failure or a timeout; AS_DataRequest, AS_GetProviderNames, AS_GetParams
 * and AS_RowRequest do so only on a communication failure. The remaining methods report the fixed
 * inactivity message instead. Every other error reaches the COM caller as a COMException, and
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmRpranBD.ServiceReference;
using Midas;

namespace KNmRpranBD
{
    /// <summary>
    /// AutoDual builds a dual class interface from the public members, so COM clients can bind to
    /// them early or late, and the fixed ProgId lets them create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("672D4924-61E1-4356-9FE4-AA33650CB744")]
    [ProgId("KNmRpranBD.KNmRpran")]
    public class KNmRpran : IKNmRpran, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text saying the inactivity time was exceeded; it replaces the exception text when
        /// a channel failure or timeout is not retried, appended to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Service channel that every forwarding method calls; it stays null until Set_Appserver
        /// runs.
        /// </summary>
        [ComVisible(false)]
        private IKNmRpranWCF com;
        /// <summary>
        /// Login payload kept from the last ProgramLogin so InicializaServer can replay it on a new
        /// channel.
        /// </summary>
        [ComVisible(false)]
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing in this class reads it afterwards.
        /// </summary>
        [ComVisible(false)]
        private object g_data_out;
        [ComVisible(false)]
        private string g_Txterror;
        /// <summary>
        /// Server and port kept so InicializaServer can rebuild the channel with the same endpoint.
        /// </summary>
        [ComVisible(false)]
        private string g_servidor;
        [ComVisible(false)]
        private string g_puerto;

        /// <summary>
        /// A parameterless constructor lets COM create the object, but it opens no connection; a
        /// method called before Set_Appserver finds com null and fails with a COMException carrying
        /// the NullReferenceException type name.
        /// </summary>
        public KNmRpran()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored payload, so a retried call runs
        /// on a fresh session; if the replayed login returns 1, its error text is raised as a
        /// COMException and the retry never happens.
        /// </summary>
        void InicializaServer()
        {
            this.Set_Appserver(this.g_servidor, this.g_puerto);
            // A login result of 1 is treated as failure and the error text is raised. A connection
            // failure during this login also makes ProgramLogin return 1.
            if (ProgramLogin(this.g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);

        }

        /// <summary>
        /// Stores the endpoint before the channel is built so later reconnects reuse it.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

                // Aborts the previous channel before it is replaced.
                if (com != null)
                    ((IClientChannel)com).Abort();
                // The new channel replaces com, so every later call, including retries, goes
                // through it.
                com = new ServiceWrapper<IKNmRpranWCF>(servidor, puerto).Channel;

        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must come first:
            // server faults become a COMException with the server text, while channel failures and
            // timeouts reconnect and retry once. The retried call runs outside the try, so its
            // exceptions reach the caller unconverted.
            try
            {
                var retValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                return retValue == null ? DBNull.Value : retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {

                InicializaServer();
                var retValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retValue == null ? DBNull.Value : retValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var retValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retValue == null ? DBNull.Value : retValue;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, so the COM error text
                // starts with the full exception type name.
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull parameters become an empty string, which the step below wraps into a
            // one-element array.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] myParams;

            // The contract takes object[], so a single value is wrapped: Params = 5 becomes {5},
            // and DBNull becomes {""}.
            if (Params is Object[])
            {
                myParams = (object[])Params;
            }
            else
            {
                myParams = new object[1];
                myParams[0] = Params;
            }

            try
            {
                var retValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                // The caller's ref Params is reset to an empty string after the call, so values
                // the server sends back in myParams are not passed on.
                Params = "";
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var retValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return retValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var retValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return retValue;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] myParams;

            // The cast runs before the try, so a non-array Data fails with an InvalidCastException
            // that is not converted to a COMException.
            if (!(Data is DBNull))
                myParams = (object[])Data;
            else
            {
                myParams = new object[1];
                myParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, myParams);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only a broken channel is retried here; a timeout below reports the inactivity
                // message without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, myParams);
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

        /// <summary>
        /// Unlike the other AS_ methods, no failure here triggers a reconnect; a communication
        /// failure becomes a COMException with its own message.
        /// </summary>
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the call, so it is kept even if this login fails
                // and is reused by every later reconnect.
                g_data_in = p_data_in;
                object[] p_DataOUT;
                // A non-array p_data_in cannot be cast to object[] and ends in the general catch
                // as a COMException.
                var retValue = com.ProgramLogin((object[])p_data_in, out p_DataOUT, out p_txtError);
                p_data_out = p_DataOUT;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A channel failure or timeout does not throw: it returns 1 with the exception
                // text, and p_data_out holds a boxed 0 instead of an array. InicializaServer
                // relies on this to raise the text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // A DBNull input is sent as a single empty-string element so the service always
            // receives an array.
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }
            try
            {
                object[] p_DataOUT;
                var retValue = com.Generic(data, out p_DataOUT);
                pDataOUT = p_DataOUT;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                // Neither a channel failure nor a timeout reconnects here; both report the
                // exception type name followed by the inactivity message.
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
                // These methods put two spaces between the type name and the message, unlike the
                // AS_ methods.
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
                object[] p_DataOUT;
                // The cast of pArrPrograma runs inside the try, so a non-array argument surfaces
                // as a COMException that names InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_DataOUT);
                pDataOUT = p_DataOUT;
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

                // The service's integer result is returned to COM unchanged.
                return com.GenerarRMT((object[])pDataIN);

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
                // The input must be an object array; DBNull is not converted here the way Generic
                // converts it.
                com.AsignaEmpresa((object[])pDataIN);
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
                object[] p_DataOUT;
                // pStError comes from the service, and the returned code is passed through as is.
                var retValue = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same recovery as AS_ApplyUpdates: rebuild the channel, replay the login, then
                // retry once outside the try.
                InicializaServer();
                object[] p_DataOUT;
                int retValue = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return retValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] p_DataOUT;
                int retValue = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return retValue;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        [ComVisible(false)]
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // If the channel was never created, there is nothing to release.
            if (com == null) return;

            var channel = (IClientChannel)com;

            // Close on a faulted channel throws, so Abort is the only way to release it.
            if (channel.State == CommunicationState.Faulted)
            {
                channel.Abort();
                return;
            }

            // Close throws when the server is unreachable or slow, so the channel is aborted then.
            try
            {
                channel.Close();
            }
            catch (Exception)
            {
                // The channel is aborted so it does not stay half-closed, and the original
                // exception is then rethrown to the caller.
                channel.Abort();
                throw;
            }
        }

    }
}

/*
 * Wraps a sessionful WCF client channel in a COM-creatable object, so COM callers can invoke the
 * remote data-provider and login operations through variants. Each public method converts COM
 * values, such as DBNull or boxed arrays, to the contract's Object[] parameters, calls the channel
 * and maps failures to COMException. Set_Appserver must run first: it builds the channel and saves
 * the endpoint, while ProgramLogin saves the login input. InicializaServer replays both to rebuild
 * the channel and log in again, which several methods do after a CommunicationException before
 * retrying once. Dispose releases whichever channel is current.
 */
using System;

namespace KNmRcesaBD
{
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using KNmRcesaBD.ServiceReference;


    /// <summary>
    /// AutoDual exposes the class members to COM for both early and late binding, and the ProgId
    /// lets COM clients create the object by name through the parameterless constructor.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmRcesaBD.KNmRcesa")]
    [Guid("F8C68384-DED2-435D-A58B-24E7C7F71514")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRcesa : IKNmRcesa, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, including the reconnects done by InicializaServer.
        /// The old channel is aborted at that point.
        /// </summary>
        private IAppServerService com;

        /// <summary>
        /// Login input kept by ProgramLogin and replayed by InicializaServer on reconnect; it stays
        /// null until the first ProgramLogin call.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login; g_Txterror becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Saved by Set_Appserver so InicializaServer can rebuild the channel with the same
        /// endpoint.
        /// </summary>
        private string g_serverAddress;
        private string g_serviceName;

        /// <summary>
        /// Appended straight after the exception's full type name: with no separator in the AS_
        /// methods and Generic, and with two spaces from BuscarFechaServidor on.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Constructor
        /// <summary>
        /// The channel is not built here, so com is null until Set_Appserver runs; a forwarding
        /// call made before that dereferences null inside its try block and surfaces as a
        /// COMException.
        /// </summary>
        public KNmRcesa() { }
        #endregion
        #region IAppServerModel Members

        /// <summary>
        /// A null result becomes DBNull.Value, so the COM caller gets a variant it can test.
        /// Connection errors reconnect, log in again and retry once. An exception from the retry is
        /// not caught here and reaches the caller as is. A timeout reconnects and logs in again too,
        /// but does not retry: the caller gets the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lData_Out;
            object lData_Out2;

            try
            {
                lData_Out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (lData_Out == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lData_Out;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // above that one; a fault reported by the service is passed on as its message
                // alone and never triggers a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A COMException from InicializaServer, raised when the re-login returns 1,
                // escapes this handler and the retry below is skipped.
                InicializaServer();
                lData_Out2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lData_Out2 == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lData_Out2;
                }
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                // Any other failure, such as a null reference, is reported as the full type name
                // followed directly by its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before the call: CommandText never goes out as null, and
        /// Params always goes out as an array, so Params = 5 is sent as {5} and DBNull as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] lArrParam;
            object lData_Out;
            object lData_Out2;
            object lData_Out3;

            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            if (Params is Object[])
            {
                lArrParam = (Object[])Params;
            }
            else
            {
                lArrParam = new object[1];
                lArrParam[0] = Params;
            }

            try
            {
                lData_Out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParam, ref OwnerData);
                // Params is reset to an empty string on each success path, so whatever the service
                // writes back into lArrParam is not returned to the COM caller.
                Params = "";
                return lData_Out;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Exceptions from this retry are not caught and reach the caller as they are, not
                // as COMException.
                lData_Out2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParam, ref OwnerData);
                Params = "";
                return lData_Out2;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects, logs in again and repeats the
                // read, returning its result instead of the inactivity message.
                InicializaServer();
                lData_Out3 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParam, ref OwnerData);
                Params = "";
                return lData_Out3;

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Data other than DBNull is cast to Object[] outside the try block, so a non-array value
        /// fails with an InvalidCastException that is not wrapped in a COMException; DBNull is sent
        /// as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lArrData;
            if (!(Data is DBNull))
            {
                lArrData = (Object[])Data;
            }
            else
            {
                lArrData = new object[1];
                lArrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lArrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lArrData);
            }
            catch (TimeoutException e)
            {
                // A timeout does not reconnect here, so the current channel is kept for the next
                // call.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        /// <summary>
        /// Same error mapping as AS_DataRequest: one reconnect and retry after a communication
        /// error, and the inactivity message without reconnecting after a timeout.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + InactivityMessage);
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
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is passed on as received, with no DBNull-to-array conversion as in AS_DataRequest.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the AS_ methods above, a communication error is not retried: it is turned into a
        /// COMException carrying only its message, and the channel is left as it is.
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
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Communication errors and timeouts are not thrown here: the method returns 0, sets
        /// p_data_out to a boxed 0 and puts the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept for re-login even if this login
                // fails; InicializaServer passes g_data_in back in, which leaves it unchanged.
                g_data_in = p_data_in;
                // A non-array input fails this cast inside the try and is reported through the
                // last handler as a COMException with the message only, without the type name.
                Object[] lArrData = (Object[])p_data_in;
                object[] p_data_outR;
                int vIntRetorno = com.ProgramLogin(lArrData, out p_data_outR, out p_txtError);
                p_data_out = p_data_outR;
                return vIntRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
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

        /// <summary>
        /// DBNull is sent as {""}; any other value is cast to Object[] before the try, so a
        /// non-array value throws an InvalidCastException that is not wrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] lArrData;

            if (pDataIN is DBNull)
            {
                lArrData = new Object[1];
                lArrData[0] = "";
            }
            else
            {
                lArrData = (Object[])pDataIN;
            }

            try
            {
                Object[] pDataOUTR;
                int vIntRetorno = com.Generic(lArrData, out pDataOUTR);
                pDataOUT = pDataOUTR;
                return vIntRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication error gets the same inactivity message as a timeout, and no
                // reconnect or retry is attempted.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This and the next four methods share one mapping: no reconnect for communication errors
        /// or timeouts, both reported as inactivity, and two spaces between type name and text.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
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
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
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
                // The cast sits inside the try, so a non-array argument is reported as a
                // COMException naming System.InvalidCastException.
                Object[] lArrData = (Object[])pArrPrograma;
                Object[] pDataOUTR;
                com.BuscarPathProgramaArreglo(lArrData, pStParams, pStTipUsua, pStCodUsua, out pDataOUTR);
                pDataOUT = pDataOUTR;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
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
                // The service's integer is returned unchanged; a non-array input fails the cast
                // and is wrapped by the last handler.
                Object[] lArrData = (Object[])pDataIN;
                return com.GenerarRMT(lArrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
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
                Object[] lArrData = (Object[])pDataIN;
                com.AsignaEmpresa(lArrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Connection errors reconnect and retry once, and a timeout reconnects without a retry,
        /// the same way as AS_ApplyUpdates. On the retry, pStError and pDataOUT come only from the
        /// second call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast is inside the try, as in BuscarPathProgramaArreglo; a cast failure is
                // not a communication error, so it never reaches the retry path.
                Object[] lArrData = (Object[])pDataIN;
                object[] pDataOUTR;
                int vIntRetorno = com.EjecutarSQL(lArrData, out pDataOUTR, out pStError);
                pDataOUT = pDataOUTR;
                return vIntRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables of the try block are out of scope
                // here; the retry sends the same array.
                Object[] lArrData = (Object[])pDataIN;
                object[] pDataOUTR;
                int vIntRetorno = com.EjecutarSQL(lArrData, out pDataOUTR, out pStError);
                pDataOUT = pDataOUTR;
                return vIntRetorno;

            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The server may have run the statement already, so it is not sent again.
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        #region Private Methods
        /// <summary>
        /// Set_Appserver runs first so the login below goes over the new channel; the contract
        /// requires sessions, so the new channel starts a session of its own in which the login is
        /// repeated. Before any login, g_data_in is null and is sent as a null array.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_serverAddress, g_serviceName);
            // Only a return of 1 throws; a communication error or timeout during this login
            // returns 0, so the caller's retry goes ahead on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Aborting rather than closing ends the current channel without throwing even when it has
        /// faulted; the replacement is the Channel of a ServiceWrapper built from the given address
        /// and service name.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName) {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServerService>(serverAddress, serviceName).Channel;

        }
        #endregion
        #region Eventos WCF

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #endregion

        #region Dispose()
        /// <summary>
        /// A faulted WCF channel cannot be closed cleanly; Close would throw, so it is aborted
        /// instead. Channels replaced by earlier reconnects were aborted by Set_Appserver.
        /// </summary>
        public void Dispose()
        {
            // com is null only if Set_Appserver was never called, in which case there is nothing
            // to release.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();

                else
                    ((IClientChannel)com).Close(); // close your WCF Channel here           
            }
        }
        #endregion


        #endregion

    }
}

/*
 * Exposes a COM-visible object that implements the Midas `IAppServer` data-provider calls and the
 * `IKIgIndic` business calls, forwarding each call to a sessionful WCF channel held in `com`.
 * `Set_Appserver` must run before any other call because `com` starts out null. `ProgramLogin`
 * saves its input so that `InicializaServer` can rebuild the channel from the saved address and
 * service name and log in again. Every method turns WCF failures into `COMException`. Some methods
 * reconnect and retry once after a communication failure or timeout, while others report the
 * inactivity notice. `Dispose` closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KIgIndicBD
{
    #region Interfaces
    /// <summary>
    /// This GUID is the COM interface identity that early-bound clients compile against, so
    /// changing it or reordering the members breaks existing callers.
    /// </summary>
    [Guid("B54D3814-9474-496A-BB18-766AEA247B67")]
    [ComVisible(true)]
    public interface IKIgIndic
    {
        /// <summary>
        /// Must be the first call on a new instance: it creates the channel that every other member
        /// dereferences.
        /// </summary>
        void Set_Appserver(string baseAddress, string serviceName);
        /// <summary>
        /// Returns the service's login code; `InicializaServer` treats 1 as a rejected login and
        /// uses `p_txtError` as the message.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    #endregion

    #region class
    /// <summary>
    /// `AutoDual` generates a class interface holding every public member, the `IAppServer` methods
    /// included, for both early and late binding. COM clients create the object by this ProgId.
    /// </summary>
    [Guid("4B62DCB8-EBF9-4CCF-B419-FA78F5970936"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ComVisible(true),
    ProgId("KIgIndicBD.KIgIndic")]
    public class KIgIndic : IKIgIndic, Midas.IAppServer, IDisposable
    {

        #region Parametros Reconexion

        /// <summary>
        /// The WCF proxy used by every call. It is null until `Set_Appserver` runs and is replaced
        /// whenever `InicializaServer` reconnects.
        /// </summary>
        KIgIndicBD.ServiceReference.IKIgIndicWCF com;
        /// <summary>
        /// The last input passed to `ProgramLogin`, which `InicializaServer` sends again to restore
        /// the server session after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// This field and the next receive the results of the replayed login; the error text
        /// becomes the `COMException` message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Written by `Set_Appserver` and read back by `InicializaServer`, so a reconnect targets
        /// the same endpoint as the first connection.
        /// </summary>
        string g_baseAddress;
        string g_serviceName;
        /// <summary>
        /// The inactivity notice shown to the user. Calls that are not retried append it to the
        /// exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel and then logs in again, in that order, so the login runs on the new
        /// channel. A communication failure or timeout inside `ProgramLogin` returns 0 rather than
        /// 1, so no exception is raised here and the caller's retry meets the failure itself.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_baseAddress, g_serviceName);
            // Only a return of exactly 1 counts as failure; any other code is taken as a
            // successful re-login.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        #endregion

        #region  AppServer

        /// <summary>
        /// ApplyUpdates - Metodo Empaquetado Dataset
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A null result is replaced with `DBNull.Value` so the COM caller receives a VARIANT
            // null instead of an empty variant.
            try
            {
                object objResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objResultado == null) { return DBNull.Value; }
                else { return objResultado; }
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                // `FaultException` derives from `CommunicationException`, so this clause must stay
                // ahead of it. A fault the service reports is passed to the caller as a COM error
                // with no reconnect.
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. An exception thrown by the retry is not handled by
                // the later catch clauses of this try, so it reaches the caller as the raw WCF
                // exception.
                InicializaServer();
                object objResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objResultado == null) { return DBNull.Value; }
                else { return objResultado; }
            }
            catch (System.TimeoutException)
            {
                // `TimeoutException` is not a `CommunicationException`, so it needs its own
                // clause. It gets the same single reconnect and retry.
                InicializaServer();
                object objResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objResultado == null) { return DBNull.Value; }
                else { return objResultado; }
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Generic como DataSet - Donde se deben empaquetar los datos en su inicializacion.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null command text is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // A COM null for `Params` becomes "" and is then wrapped below as the one-element
            // array `{""}`, which the contract needs in place of null.
            if (Params is DBNull) { Params = ""; }
            object[] objArr;
            // An array is sent as is; any single value is wrapped. For example, `Params = 5` is
            // sent as `{5}`.
            if (Params is object[] && !(Params is DBNull)) { objArr = (object[])Params; }
            else { objArr = new object[] { Params }; }
            try
            {
                // The service may change `objArr` through `ref`, but that array is not copied
                // back; the caller's `Params` is set to "" instead.
                object objResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";
                return objResultado;
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry reuses the same `objArr`; the failed call threw before it could assign
                // the `ref` arguments.
                InicializaServer();
                object objResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";
                return objResultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object objResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";
                return objResultado;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DataRequest - Metodo Empaquetado Dataset
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Any value that is not `DBNull` is cast to `object[]`. This cast runs before the try,
            // so a scalar raises `InvalidCastException` to the caller without the `COMException`
            // wrapping.
            object[] objArr;
            if (!(Data is DBNull)) { objArr = (object[])Data; }
            else { objArr = new object[] { "" }; }
            try
            {
                return com.AS_DataRequest(ProviderName, objArr);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures reconnect here; a timeout is reported with the
                // inactivity notice and is not retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objArr);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetProviderNames - Metodo Empaquetado Dataset
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no arguments, so nothing is prepared before the call. Error handling
                // matches `AS_DataRequest`: one retry after a communication failure, no retry
                // after a timeout.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetParams - Metodo Empaquetado Dataset
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // `OwnerData` makes a round trip through the service, so the caller sees whatever
                // value the server returns.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_RowRequest - Metodo Empaquetado Dataset
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // `Row` is forwarded untouched, with none of the `DBNull` or array handling used
                // by the other data calls.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_Execute - Metodo Empaquetado Dataset
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This call is never retried: communication failures and timeouts are both
                // reported as COM errors without reconnecting.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
                // Only the WCF message is reported here, without the type name or the inactivity
                // notice.
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);   
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        #endregion

        #region Utilitario

        /// <summary>
        /// Called once by the COM client and again by `InicializaServer` on every reconnect. The
        /// address and service name are stored before the channel is built, so the next reconnect
        /// reuses them.
        /// </summary>
        public void Set_Appserver(string baseAddress, string serviceName)
        {
            g_baseAddress = baseAddress;
            g_serviceName = serviceName;
            // The previous channel, often faulted after a failure, is aborted so that its
            // connection and session are released before it is replaced.
            if (com != null) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            // The casts to `IClientChannel` here and in `Dispose` rely on this channel object
            // implementing that interface.
            com = new ServiceWrapper<ServiceReference.IKIgIndicWCF>(baseAddress, serviceName).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region Interfaz
        /// <summary>
        /// ProgramLogin
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call so that `InicializaServer` can replay it
                // even if this attempt fails.
                g_data_in = p_data_in;
                object[] v_data_out;
                // `p_data_in` must be an `object[]`; anything else raises `InvalidCastException`,
                // which the last clause turns into a COM error.
                int resultado =  com.ProgramLogin((object[])p_data_in, out v_data_out, out p_txtError);
                p_data_out = v_data_out;
                return resultado;
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
                // A communication failure is returned as code 0, a boxed 0 in `p_data_out` and the
                // WCF text in `p_txtError`, instead of an exception.
                p_data_out = 0;
                p_txtError = TheFault.Message;
                return 0;
            }
            catch (System.TimeoutException TheFault)
            {
                p_data_out = 0;
                p_txtError = TheFault.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike most other methods, only the message is passed on here, without the
                // exception type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Generic
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objIN;
            // A COM null is sent as `{""}`. Other non-array values fail the cast before the try
            // and escape without `COMException` wrapping.
            if (pDataIN is DBNull) { objIN = new object[] { "" }; }
            else { objIN = (object[])pDataIN; }
            try
            {
                object[] p_DataOUT;
                int resultado = com.Generic(objIN, out p_DataOUT);
                pDataOUT = p_DataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
              // `Generic` does not reconnect; a lost session reaches the caller as the inactivity
              // notice.
              throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);                 
            }
        }

    
        /// <summary>
        /// BuscarFechaServidor
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time, not the local clock.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);  
            }
        }

                
        /// <summary>
        /// ActualizarSalidas
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged; failures follow the same no-retry
                // pattern as `BuscarFechaServidor`.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
               throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);  
            }
        }

        /// <summary>
        /// BuscarPathProgramaArreglo
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT_prg;
                // The cast sits inside the try, so a non-array `pArrPrograma` becomes a
                // `COMException` carrying "System.InvalidCastException".
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_prg);
                pDataOUT = pDataOUT_prg;
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  "   + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);  
            }
        }
        
        /// <summary>
        /// GenerarRMT
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The return code from the service is passed through unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
               throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// AsignaEmpresa
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Sends the input to the service. Like the calls around it, a lost session is
                // reported rather than retried.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException TheFault)
            {
              throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);   
            }

        }

        /// <summary>
        /// EjecutarSQL
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            try {
                object[] p_DataOUT;
                // The cast sits inside the try; a wrong input type ends up in the last clause and
                // is not retried.
                int resultado = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException TheFault)
            {
                throw new System.Runtime.InteropServices.COMException(TheFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once with the same input. Exceptions from the retry leave
                // this method unwrapped.
                InicializaServer();
                object[] p_DataOUT;
                int resultado = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication failure.
                InicializaServer();
                object[] p_DataOUT;
                int resultado = com.EjecutarSQL((object[])pDataIN, out p_DataOUT, out pStError);
                pDataOUT = p_DataOUT;
                return resultado;
            }
            catch (Exception ex)
            {
                 // Reports any other failure as a `COMException` with the type name, two spaces
                 // and the message.
                 throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); 
            }
        }
        #endregion

        #region comdispose
        /// <summary>
        /// Nothing happens if `Set_Appserver` was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // `Close` on a faulted channel throws, so a faulted channel is aborted. A healthy
                // one is closed gracefully, which also ends its server session.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        #endregion
    }
    #endregion
}

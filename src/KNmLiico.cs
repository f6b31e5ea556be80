/*
 * Lets COM clients reach a session-based WCF service: each Midas app-server call and each custom
 * call is forwarded over one channel, with VARIANT inputs cast or wrapped into the object arrays
 * the contract expects. Set_Appserver must run first to build the channel, and ProgramLogin next;
 * both save their inputs in fields. When a call hits a CommunicationException, most of the Midas
 * calls and EjecutarSQL call InicializaServer, which replays those saved inputs to open a new
 * session, and then send the call once more. The other calls only report the failure, and most
 * failures reach the caller as COMException.
 */
using System;
using KactusDiscovery;
using KNmLiicoBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmLiicoBD
{
    /// <summary>
    /// AutoDual has COM interop also build a dual class interface from this class's public members,
    /// so adding, removing or reordering public members changes that interface for early-bound
    /// clients; the fixed Guid and ProgId are what clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("28BFFC26-A096-418B-807B-D58343E0FC85")]
    [ProgId("KNmLiicoBD.KNmLiico")]
    public class KNmLiico : IKNmLiico, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a lost channel or timeout is reported; the
        /// text tells the user the idle time ran out and to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Session channel built by Set_Appserver, which aborts the one it replaces. InicializaServer
        /// replaces it after a connection failure, and Dispose closes or aborts it.
        /// </summary>
        private KNmLiicoBD.ServiceReference.IKNmLiicoWCF com;
        // metodos de Appserver

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object res;
            try
            {
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM sees as a null VARIANT rather than
                // an empty one.
                if (res == null)
                    return DBNull.Value;
                else return res;
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              // This resend runs inside the catch, so if it or InicializaServer fails, the
              // exception leaves this method without passing through the handlers below.
              res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              if (res == null)
                  return DBNull.Value;
              else return res;
            }
            catch (System.TimeoutException p)
            { InicializaServer();
              // A timeout rebuilds the session for later calls but reports this one as failed
              // rather than resending it.
              throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message);
            }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// server and port.
        /// </summary>
        string g_server;
        string g_port;

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror receive the replayed login's output and error text and are read only there.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull is replaced by an empty string, which the next check then wraps: DBNull
            // becomes {""}, a scalar such as 7 becomes {7}, and an object array passes through
            // unchanged, since the contract takes object[].
            if (Params is System.DBNull)
                Params = "";

            object[] arr;
            if (Params is System.DBNull || !(Params is object[]))
            {
                arr = new object[1];
                arr[0] = Params;
            }
            else
                arr = (object[])Params;

            object res;
            try
            {
                // arr is passed by ref, so the server can replace it, but the caller's Params is
                // set to an empty string afterwards rather than to arr.
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              // The retry resends arr and CommandText as prepared above, so the inputs are
              // normalised only once.
              res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
              Params = "";
              return res;
            }
            catch (System.TimeoutException)
            { InicializaServer();
              // Unlike AS_ApplyUpdates, a timeout here reconnects and sends the same request
              // again.
              res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
              Params = "";
              return res;
            }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the retry in the catch resends the same array.
            object[] arr = null;
            try
            {
                // DBNull becomes {""}; any other value must already be an object array, or the
                // cast throws and the last handler reports it as a COMException.
                if (!(Data is System.DBNull))
                    arr = (object[])Data;
                else
                {
                    arr = new object[1];
                    arr[0] = "";
                }
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              // Reconnect, log in again with the saved data, and resend once; a timeout, in
              // contrast, is only reported.
              return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public object AS_GetProviderNames()
        {
            try
            { return com.AS_GetProviderNames(); }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              // Provider names are requested again on the rebuilt session; a second failure
              // propagates from this catch unconverted.
              return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer();
              // As in the other retrying Midas calls except AS_GetRecords, a timeout is reported
              // with the idle-time text and the channel is not rebuilt.
              return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // The one Midas call with no reconnect: a lost channel is reported with its own
            // message, and the channel is left as it was.
            try
            { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved data. This only works after
        /// Set_Appserver and ProgramLogin have both run once. A login result of 1, or a login call
        /// that failed on connection or timeout (g_data_out is then 0), is raised as a COMException
        /// carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            // If g_data_in holds anything but an object array or null, ProgramLogin's cast fails
            // and its last handler throws a COMException before this check runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }
        public void Set_Appserver(string server, string port)
        {
            //initialiasation des variables
            g_server = server;
            g_port = port;

            //connexion a WCF
            if (com != null)
                (com as IClientChannel).Abort();
            com = new KactusDiscovery.ServiceWrapper<KNmLiicoBD.ServiceReference.IKNmLiicoWCF>(server, port).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // A lost channel or timeout does not throw here: it returns 0 with p_data_out set to
            // the integer 0 and the error text in p_txtError, so callers, InicializaServer
            // included, must inspect the outputs.
            try
            {
                // Saved before the cast so that a reconnect replays exactly what the caller
                // passed, even if this attempt fails.
                g_data_in = p_data_in;
                object[] lstrDatos = (object[])p_data_in;
                object[] lstrRespuesta;
                int lnResult;
                lnResult = com.ProgramLogin(lstrDatos, out lstrRespuesta, out p_txtError);
                p_data_out = lstrRespuesta;
                return lnResult;
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { p_data_out = 0; p_txtError = p.Message; return 0; }
            catch (System.TimeoutException p)
            { p_data_out = 0; p_txtError = p.Message; return 0; }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // Generic never reconnects: a lost channel and a timeout both give the idle-time text,
            // leaving the channel as is.
            try
            {
                object[] lstrDatos;
                // DBNull becomes {""}; any other value must be an object array, or the cast fails
                // and is reported through the last handler.
                if (pDataIN is System.DBNull)
                {
                    lstrDatos = new object[1];
                    lstrDatos[0] = "";
                }
                else
                    lstrDatos = (object[])pDataIN;
                object[] lstrRespuesta;
                int lnResult;
                lnResult = com.Generic(lstrDatos, out lstrRespuesta);
                // pDataOUT is assigned only when the call returns; every failure path throws
                // instead.
                pDataOUT = lstrRespuesta;
                return lnResult;
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + p.Message); }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // A lost channel or timeout is reported with two spaces before the idle-time text;
                // the channel is not rebuilt.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Like BuscarFechaServidor, any failure becomes a COMException and no reconnect is
                // tried.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // pArrPrograma must be an object array; pDataOUT is set only on success, since
                // every handler below throws.
                object[] pDataPrograma = (object[])pArrPrograma;
                object[] pDataOutPut;
                com.BuscarPathProgramaArreglo(pDataPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOutPut);
                pDataOUT = pDataOutPut;

            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                // The input must be an object array; otherwise the cast throws
                // InvalidCastException, which becomes a COMException with its type name.
                object[] datos = (object[])pDataIN;
                return com.GenerarRMT(datos);
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }
        }
        public void AsignaEmpresa(object pDataIN){

            try
            {

                // Same rule as GenerarRMT: the input must be an object array, and the method
                // returns nothing.
                object[] datos = (object[])pDataIN;
                com.AsignaEmpresa(datos);
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message); }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }
        }
         /// <summary>
         /// This and AS_ApplyUpdates are the only custom calls that reconnect and retry. After a
         /// timeout they reconnect but do not send the call again, as the server may have run it.
         /// The input is cast again inside the catch because the variables in the try are not in
         /// scope there.
         /// </summary>
         public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError){

          try
            {

                object[] datos = (object[])pDataIN;

                object[] salida;

                // pStError is assigned by the service call, so on success both outputs come
                // straight from the server.
                int res = com.EjecutarSQL(datos, out salida, out pStError);
                pDataOUT = salida;
                return res;
            }
            catch (System.ServiceModel.FaultException p)
            { throw new System.Runtime.InteropServices.COMException(p.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] datos = (object[])pDataIN;

                object[] salida;

                // If InicializaServer or this resend fails, the exception leaves the method from
                // inside the catch, bypassing the handlers below.
                int res = com.EjecutarSQL(datos, out salida, out pStError);
                pDataOUT = salida;
                return res;
            }
            catch (System.TimeoutException p)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + Message);
            }
            catch (System.Exception p)
            { throw new System.Runtime.InteropServices.COMException(p.GetType().FullName + "  " + p.Message); }

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted one is aborted; otherwise Close
                // ends the session with the server in an orderly way.
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        } 
    }
}

/*
 * Exposes to COM clients a class that forwards each call to a session-based WCF service channel.
 * It turns COM variant arguments, such as DBNull or single values, into the object[] shapes the
 * contract expects, and wraps caught failures in a COMException. Set_Appserver must run first,
 * since it creates the channel that every other call uses. ProgramLogin then opens the session and
 * keeps its input for later reconnects. When the channel drops or times out, some methods rebuild
 * the channel, log in again through InicializaServer and retry once, some reconnect and then
 * report the failure, and the rest only report it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using AppServerBridge.ServiceReference;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// COM contract for the extra service operations. Parameters typed object receive variants from
    /// the client and are cast to object[] by the implementation, so callers pass arrays except
    /// where a Null variant is handled explicitly.
    /// </summary>
    [ComVisible(true)]
    [Guid("C750A73E-8A09-461A-834F-D12720BF8956")]
    public interface IComAppServer
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every later
        /// call uses.
        /// </summary>
        void Set_Appserver(string valueA,string valueB);

        /// <summary>
        /// p_data_in must hold an array at run time; the value is also kept so the same login can
        /// be replayed after a reconnect.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        
        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class's own public members, including the AS_ methods of the second
    /// interface, to both late-bound and early-bound COM clients. The ProgId and Guid are how
    /// clients locate it after registration.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KGnLsiifBD.KGnLsiif")]
    [Guid("713FD56F-9FB5-4C6F-BC02-31842D459698")]
    public class ComAppServer : IComAppServer, Midas.IAppServer, IDisposable
    {
        #region variables locales

        /// <summary>
        /// Inactivity text appended after the exception type name when a connection drops or times
        /// out. Some methods put two spaces before it and others append it directly.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel: null until Set_Appserver runs, and replaced on every reconnect. The
        /// casts to IClientChannel elsewhere depend on this object also implementing that
        /// interface.
        /// </summary>
        ServiceReference.IAppServerService com;
        /// <summary>
        /// Login input saved by ProgramLogin so InicializaServer can repeat the same login on a new
        /// channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login and are overwritten on each
        /// reconnect; g_Txterror becomes the exception message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// address and port.
        /// </summary>
        private string g_address;
        private string g_port;

        #endregion
        #region Constructor 

        /// <summary>
        /// COM creation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public ComAppServer()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored data. Set_Appserver and
        /// ProgramLogin must have run once first. The contract requires a session, and a new
        /// channel starts a new one, so the login has to be repeated. Only a result of 1 throws. A
        /// connection failure during login returns 0, so it passes through here, and the retried
        /// call or the report that follows raises its own exception.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_port);
            if (ProgramLogin(g_data_in,out g_data_out, out g_Txterror) == 1) 
            {
                throw new COMException(g_Txterror);
            }
        }
        
        /// <summary>
        /// 
        /// Función que inicia la coneccion WCF 
        /// </summary>
        /// <param name="valueA">Dirección del servidor</param>
        /// <param name="valueB">Puerto del servidor</param>
        public void Set_Appserver(string valueA,string valueB)
        {
            g_address = valueA;
            g_port = valueB;

            // Replaces the channel reference, aborting the old channel. Every later call,
            // including retries, uses the channel created here.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, because Close would throw, so it is
        /// aborted instead. Any other state gets an orderly Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

         #endregion

        #region Implementacion de Metodos
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object _result;

            // FaultException derives from CommunicationException, so its catch must stay first.
            // Otherwise server faults would be treated as dropped connections.
            try
            {
                _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than an Empty one.
                if (_result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return _result;
                }
            }
            catch(FaultException _fexcep)
            {
                throw (new COMException(_fexcep.Message));
            }
            catch(CommunicationException _cexcep)
            {
                // Reconnects, but does not send the delta again: the server may already have
                // applied it before the connection dropped.
                InicializaServer();
                throw (new COMException(_cexcep.GetType().FullName + Message));
            }
            catch(TimeoutException _eTimeout)
            {
                // A timeout is treated like a dropped connection here: reconnect, then report it.
                InicializaServer();
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }  
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. After a dropped connection or a timeout,
        /// it reconnects and runs the same read once more.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A missing command text is sent as an empty string instead of null.
            if (CommandText == null)
                CommandText = "";

            // A Null variant becomes "", which the next step wraps, so the service receives the
            // one-element array {""}.
            if (Params is DBNull)
                Params = "";


            object[] pArr;



            // Arrays pass through unchanged and any other value is wrapped; for example Params = 5
            // is sent as {5}.
            if (Params is object[])
                pArr = (object[])Params;
            else
            {
                pArr = new object[1];
                pArr[0] = Params;
            }


            try
            {
                // pArr is passed by ref, but whatever the service writes back into it is never
                // copied to Params.
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArr, ref OwnerData);

                //Devuelve Empty para no causar errores en las capas
                Params = "";

                return _result;

            }
            catch (FaultException _fexcep)
            {
                throw (new COMException(_fexcep.Message));
            }
            catch (CommunicationException)
            {
                // An exception from the repeated call is not caught by the sibling catch blocks,
                // so it reaches the COM caller as thrown, not wrapped in a COMException.
                InicializaServer();
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArr, ref OwnerData);

                //Devuelve Empty para no causar errores en las capas
                Params = "";
                return _result;
            }
            catch (TimeoutException )
            {
                // A timeout here also gets a reconnect and one retry, unlike the other read
                // wrappers, which only report it.
                InicializaServer();
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArr, ref OwnerData);

                //Devuelve Empty para no causar errores en las capas
                Params = "";
                return _result;
            }  
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }


        /// <summary>
        /// A Null variant is sent as {""}. Anything else is cast to object[] before the try, so a
        /// non-array value throws InvalidCastException to the caller unwrapped, and a null Data is
        /// sent as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pArrDataIN;

            if (!(Data is DBNull))
                pArrDataIN = (object[])Data;
            else
            {
                pArrDataIN = new object[1];
                pArrDataIN[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pArrDataIN);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException)
            {
                // Retried once on the new session after a dropped connection; a timeout below is
                // only reported.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pArrDataIN);
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }


        /// <summary>
        /// Same reconnect-and-retry-once pattern as AS_DataRequest, with no arguments to adapt.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }


        /// <summary>
        /// Same reconnect-and-retry-once pattern. The service's OwnerData value comes back to the
        /// caller through the ref parameter.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }

        /// <summary>
        /// Same pattern again: Row is passed through as received, without conversion to an array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }

        /// <summary>
        /// No reconnect for either failure. A dropped connection is reported with the exception's
        /// own message, without the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }
        }

        /// <summary>
        /// The cast of p_data_in runs inside the try, so a non-array input surfaces as a
        /// COMException from the general catch.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login keeps this input for later
                // reconnects.
                g_data_in = p_data_in;
                object[] pArrDataOUT;
                int iRetorno = com.ProgramLogin((object[])p_data_in, out pArrDataOUT, out p_txtError);
                p_data_out = pArrDataOUT;
                return iRetorno;
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                // On a dropped connection or a timeout, the out value is the boxed integer 0, not
                // an array, and the error text is the exception message.
                p_data_out = 0;
                p_txtError = _cexcep.Message;
                return 0;
            }
            catch (TimeoutException _eTimeout)
            {
                p_data_out = 0;
                p_txtError = _eTimeout.Message;
                return 0;
            }

            catch (Exception _excep)
            {
                throw (new COMException(_excep.Message));
            }
        }

        /// <summary>
        /// A Null variant is sent as {""}. For any other value the cast to object[] happens before
        /// the try, so a wrong type throws InvalidCastException unwrapped. Failures here never
        /// trigger a reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArr;

            if (pDataIN is DBNull)
            {
                pArr = new object[1];
                pArr[0]="";    
            }
            else
            {
                pArr = (object[])pDataIN;
            }

            try
            {
                object[] pArrDataOUT;
                int iRetorno = com.Generic(pArr, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
                return iRetorno;
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.GetType().FullName + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + _excep.Message));
            }

        }

        //Metodo que Devuelve la Fecha del Servidor 
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                // The wrappers from here on separate the type name and the text with two spaces,
                // giving a message such as "System.TimeoutException  " followed by the inactivity
                // text.
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }
        }

        //Metodo que Actualiza las Salidas de los Programas
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }
        }

        //Metodo que Devuelve el Path del Exe, Parametros de ejecucion y el Recurso designados para los permisos
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException whose
                // text starts with "System.InvalidCastException  ".
                object[] pArr = (object[])pArrPrograma;
                object[] pArrDataOUT;
                com.BuscarPathProgramaArreglo(pArr, pStParams, pStTipUsua, pStCodUsua, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }
        }


        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same in-try cast. The service's integer result is returned unchanged, and
                // failures are only reported.
                object[] pArr = (object[])pDataIN;
                return com.GenerarRMT(pArr);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // No reconnect on failure, unlike EjecutarSQL below.
                object[] pArrEmp = (object[])pDataIN;
                com.AsignaEmpresa(pArrEmp);
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }
        }

        /// <summary>
        /// pStError is filled by the service. On any exception the method throws instead, so the
        /// caller never reads it in that case.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError)
        {
            try
            {
                object[] pArr = (object[])pDataIN;
                object[] pArrDataOUT;
                Int32 iRetorno = com.EjecutarSQL(pArr, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return iRetorno;
            }
            catch (FaultException fexcep)
            {
                throw (new COMException(fexcep.Message));
            }
            catch (CommunicationException _cexcep)
            {
                // Reconnects, but does not run the statement again: the first attempt may have
                // reached the server before the connection dropped.
                InicializaServer();
                throw (new COMException(_cexcep.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _eTimeout)
            {
                // A timeout is also reported after a reconnect, for the same reason.
                InicializaServer();
                throw (new COMException(_eTimeout.GetType().FullName + "  " + Message));
            }
            catch (Exception _excep)
            {
                throw (new COMException(_excep.GetType().FullName + "  " + _excep.Message));
            }

        }


        #endregion
    }
}

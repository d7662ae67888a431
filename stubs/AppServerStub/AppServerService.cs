// Stand-in for the application server behind IAppServerService, which can't be had here. It keeps
// the login and company of each session and, shared by all sessions, providers that hold lists of
// byte[] data packets; it runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly Dictionary<string, List<byte[]>> providers = new Dictionary<string, List<byte[]>>();
        private string user;
        private string company = "";

        /// <summary>
        /// Hosts the service at net.tcp://localhost:port/ with the binding that ServiceWrapper uses.
        /// </summary>
        public static ServiceHost Open(string port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        private void Received(string operation, object argument)
        {
            Console.WriteLine(operation + " " + argument);
            if (user == null)
                throw new FaultException(operation + ": the session has not logged in");
        }

        private static List<byte[]> Records(string providerName)
        {
            List<byte[]> records;
            if (!providers.TryGetValue(providerName, out records))
                throw new FaultException("Unknown provider: " + providerName);
            return records;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = Convert.ToString(pDataIN[0]);
            Console.WriteLine("ProgramLogin " + login);
            pDataOUT = null;
            pStError = "";
            if (login == "")
            {
                pStError = "No user was given";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", pDataIN[0]);
            company = Convert.ToString(pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", string.Join(",", pArrPrograma));
            pDataOUT = pArrPrograma.Select(code => (object)(company + "\\" + code + ".exe " + pStParams)).ToArray();
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", string.Join(",", pDataIN));
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", string.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = Convert.ToString(pDataIN[0]);
            Received("EjecutarSQL", statement);
            pDataOUT = null;
            pStError = "";
            if (statement == "")
            {
                pStError = "No statement was given";
                return 1;
            }
            pDataOUT = new object[] { statement };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                    providers[ProviderName] = new List<byte[]>();
                providers[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName);
            lock (providers)
            {
                List<byte[]> records = Records(ProviderName);
                List<byte[]> taken = records.Take(Count == -1 ? records.Count : Count).ToList();
                RecsOut = taken.Count;
                return taken.SelectMany(record => record).ToArray();
            }
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames", "");
            lock (providers)
                return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName);
            lock (providers)
                return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName);
            return Data.Length;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", CommandText);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("No command was given");
        }
    }
}

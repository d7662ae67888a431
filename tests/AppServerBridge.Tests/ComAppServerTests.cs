using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerBridge;
using AppServerStub;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Drives ComAppServer as a COM client does, over ServiceWrapper's channel, against the
    /// stand-in server hosted in this process on a free loopback port.
    /// </summary>
    public class ComAppServerTests : IDisposable
    {
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        private readonly string port;
        private ServiceHost host;
        private readonly ComAppServer server = new ComAppServer();

        public ComAppServerTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServerService.Open(port);
            server.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        private void LogIn()
        {
            object data;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
        }

        private void RestartHost()
        {
            host.Close();
            host = AppServerService.Open(port);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersCodeAndData()
        {
            object data;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);

            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out data, out error));
            Assert.Equal("No user was given", error);
        }

        [Fact]
        public void ProgramLogin_WithTheServerGone_ReturnsZeroAndTheErrorText()
        {
            LogIn();
            host.Close();

            object data;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(0, data);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ProviderCalls_ReachTheServersProviders()
        {
            LogIn();
            string provider = "Clientes" + port;
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, new byte[] { 1, 2 }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            server.AS_ApplyUpdates(provider, new byte[] { 3 }, 0, out errorCount, ref ownerData);

            Assert.Contains(provider, ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, server.AS_GetParams(provider, ref ownerData));

            int recsOut;
            object parameters = 5;
            Assert.Equal(new byte[] { 1, 2, 3 }, server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            Assert.Equal(new byte[] { 9 }, server.AS_RowRequest(provider, new byte[] { 9 }, 0, ref ownerData));
            Assert.Equal(1, server.AS_DataRequest(provider, DBNull.Value));
        }

        [Fact]
        public void ServerFaults_BecomeComExceptionsWithTheServersText()
        {
            object parameters = null, ownerData = null;
            Assert.Contains("has not logged in", Assert.Throws<COMException>(() => server.AS_Execute("Clientes", "SELECT 1", ref parameters, ref ownerData)).Message);

            LogIn();
            Assert.Equal("No command was given", Assert.Throws<COMException>(() => server.AS_Execute("Clientes", "", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void SessionServices_UseTheSessionsCompany()
        {
            LogIn();
            server.AsignaEmpresa(new object[] { "07" });
            object data;
            server.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "-a", "U", "ana", out data);
            Assert.Equal(new object[] { "07\\NOM.exe -a", "07\\CON.exe -a" }, (object[])data);

            Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out data));
            Assert.Equal(new object[] { "a", "b" }, (object[])data);
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
            server.ActualizarSalidas("NOM");
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_ReconnectsAndLogsInAgainAfterARestart()
        {
            LogIn();
            object data;
            string error;
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("No statement was given", error);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])data);

            RestartHost();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])data);
        }

        [Fact]
        public void CallsThatDoNotReconnect_ReportInactivityAfterARestart()
        {
            ComAppServer other = new ComAppServer();
            other.Set_Appserver("localhost", port);
            LogIn();
            object data;
            string error;
            other.ProgramLogin(new object[] { "luis", "clave" }, out data, out error);
            RestartHost();

            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out data)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => other.BuscarFechaServidor()).Message);
            other.Dispose();
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            LogIn();
            server.Dispose();
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
    }
}

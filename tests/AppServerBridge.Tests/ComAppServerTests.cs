using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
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
        /// <summary>
        /// This is the text the bridge's COMException is expected to carry after a client timeout
        /// or a lost server session.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        private readonly string port;
        private ServiceHost host;
        private readonly ComAppServer server = new ComAppServer();

        public ComAppServerTests()
        {
            // Port 0 makes the system assign a free port, which is read back and released so the
            // host can bind it.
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

        /// <summary>
        /// Closing the host ends every server-side session along with its login and company. The
        /// new host listens on the same port, so the bridge's existing channel now points at a
        /// server that does not know its session.
        /// </summary>
        private void RestartHost()
        {
            host.Close();
            host = AppServerService.Open(port);
        }

        /// <summary>
        /// Slows each line that the stand-in prints before it runs a call.
        /// </summary>
        private class SlowLog : StringWriter
        {
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Runs a call that times out on the client after one second, while the server takes two
        /// and then runs it all the same. Returns what the server printed meanwhile.
        /// </summary>
        private string TimedOut(Action call)
        {
            // The field named "com" is reached by reflection and cast to IContextChannel. Only
            // this bridge's channel gets the one-second OperationTimeout.
            object channel = typeof(ComAppServer).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            TextWriter console = Console.Out;
            SlowLog log = new SlowLog();
            Console.SetOut(log);
            try
            {
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => call()).Message);
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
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
            // With the server gone the test still expects code 0, with data 0 and a non-empty
            // error text. The failure is thus reported through the error text, not the return
            // code.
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

            // A delta that the server applied after the client gave up is not sent again.
            TimedOut(() => server.AS_ApplyUpdates(provider, new byte[] { 4 }, 0, out errorCount, ref ownerData));
            // A count of 4 would mean the timed-out delta was sent again, and 2 would mean the
            // server never applied it.
            Assert.Equal(3, server.AS_GetParams(provider, ref ownerData));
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
            // Each code becomes company + "\" + code + ".exe " + params, so "NOM" gives
            // "07\NOM.exe -a". This shows the company from AsignaEmpresa stays in the session.
            Assert.Equal(new object[] { "07\\NOM.exe -a", "07\\CON.exe -a" }, (object[])data);

            Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out data));
            Assert.Equal(new object[] { "a", "b" }, (object[])data);
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
            server.ActualizarSalidas("NOM");
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_ReconnectsAndLogsInAgainButDoesNotRunTheStatementTwice()
        {
            LogIn();
            object data;
            string error;
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("No statement was given", error);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])data);

            RestartHost();
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error)).Message);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])data);

            string log = TimedOut(() => server.EjecutarSQL(new object[] { "INSERT 3" }, out data, out error));
            Assert.Single(log.Split('\n'), line => line.StartsWith("EjecutarSQL INSERT 3"));
        }

        [Fact]
        public void CallsThatDoNotReconnect_ReportInactivityAfterARestart()
        {
            // A second bridge with its own logged-in session shows the failure below is not tied
            // to one instance.
            ComAppServer other = new ComAppServer();
            other.Set_Appserver("localhost", port);
            LogIn();
            object data;
            string error;
            other.ProgramLogin(new object[] { "luis", "clave" }, out data, out error);
            RestartHost();

            // Unlike EjecutarSQL, these calls are expected to keep failing with the inactivity
            // text rather than reconnect.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out data)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => other.BuscarFechaServidor()).Message);
            other.Dispose();
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            LogIn();
            server.Dispose();
            // After Dispose the bridge reports the ObjectDisposedException as a COMException whose
            // message begins with the exception's type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
    }
}

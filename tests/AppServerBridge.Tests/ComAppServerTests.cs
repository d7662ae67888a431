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
    }
}

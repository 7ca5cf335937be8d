using LicenseServer;
using MelsaRa.License.ClientLib;
using System;
using System.Net;
using System.Net.Sockets;

namespace MelsaRa.FileBackup.Tests
{
    /// <summary>
    /// Starts the refusing stand-in server on a free loopback port and points the client at it.
    /// </summary>
    public class LicenseServerFixture : IDisposable
    {
        private readonly RefusingLicenseServer Server;

        public LicenseServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new RefusingLicenseServer(port);
            ClientLicense.ServerUri = "http://localhost:" + port + "/";
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}

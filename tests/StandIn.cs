using System.Net;
using System.Net.Sockets;
using EasyPay;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the stand-in servers on a free loopback port and points the settings at them.</summary>
    public static class StandIn
    {
        public const string Key = "test-key";

        public static StandInServer Start()
        {
            // Port 0 lets the OS pick a free port. The probe stops so the server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StandInServer($"http://127.0.0.1:{port}/", Key);
            server.Start();
            // These settings are static and shared by every test, so parallel runs are disabled.
            AccountConfig.PayServerURL = $"http://127.0.0.1:{port}";
            AccountConfig.Lantanex_AUTH_Salt = Key;
            return server;
        }
    }
}

/*
 * Starts a RecordingServer on a free loopback port and builds clients registered the way a user
 * registers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MeteorClient;
using Stubs.RecordingServer;

namespace Tests
{
    /// <summary>Starts the recording-server stand-in on a free loopback port.</summary>
    internal static class ServerHelper
    {
        /// <summary>
        /// Created once when the class is first used, so every client that Registered makes shares
        /// one plugin id for the run.
        /// </summary>
        public static readonly string PluginId = Guid.NewGuid().ToString();

        public static RecordingServer Start()
        {
            // Port 0 lets the system choose a free port. The probe is stopped at once so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new RecordingServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            server.Start();
            return server;
        }

        /// <summary>A client registered the way a user does it: code issued, approved, token fetched.</summary>
        public static IMeteorClient Registered(RecordingServer server)
        {
            var client = MeteorClientFactory.GetRestFulClient(PluginId, server.BaseUrl);
            var code = client.GetRegistrationToken(PluginId).Result;
            server.Approve(code);
            client.UpdateAppToken(client.GetAccessToken(PluginId, code).Result);
            return client;
        }
    }
}

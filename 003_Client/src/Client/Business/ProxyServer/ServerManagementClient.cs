using System;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>
    /// The client side of a remote management server (the Daldevel Proxy that runs remote commands for an entry):
    /// who calls (application, platform, version) and where the server listens. An empty server name stands for the
    /// default server, the one on this computer.
    /// </summary>
    public class ServerManagementClient
    {
        public const string DefaultServer = "localhost";

        public ServerManagementClient(ClientApplicationInfo clientInfo, string server, int port)
        {
            if (port <= 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            this.ClientInfo = clientInfo;
            this.Server = string.IsNullOrWhiteSpace(server) ? DefaultServer : server.Trim();
            this.Port = port;
        }

        public ClientApplicationInfo ClientInfo { get; }

        public int Port { get; }

        public string Server { get; }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>Checks that the server accepts connections; throws when it can't be reached in time.</summary>
        public void Ping()
        {
            using (var client = new TcpClient())
            {
                IAsyncResult pending = client.BeginConnect(this.Server, this.Port, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(this.Timeout))
                {
                    throw new TimeoutException($"{this.Server}:{this.Port} did not answer within {this.Timeout.TotalSeconds:0} s.");
                }

                client.EndConnect(pending);
            }
        }
    }
}

using System;

namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>Where remote commands go when they run through a management server (address and caller).</summary>
    public class RemoteManagementClient
    {
        public RemoteManagementClient(ClientApplicationInfo clientInfo, string server, int port)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentNullException(nameof(server));
            }

            this.ClientInfo = clientInfo;
            this.Server = server;
            this.Port = port;
        }

        public ClientApplicationInfo ClientInfo { get; }

        public int Port { get; }

        public string Server { get; }
    }
}

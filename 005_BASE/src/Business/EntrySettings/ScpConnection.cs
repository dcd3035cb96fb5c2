namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// SCP settings of an entry: <see cref="Connection.Scp"/>.
    /// </summary>
    public class ScpConnection : BasePrivateKeySettings
    {
        public string Host { get; set; }

        /// <summary>Port; 0 means the default SSH port.</summary>
        public int Port { get; set; }

        public bool Anonymous { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        // Proxy
        public bool UseProxy { get; set; }

        public ProxyTunnelType ProxyType { get; set; } = ProxyTunnelType.SOCKS5;

        public string ProxyUrl { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }
    }
}

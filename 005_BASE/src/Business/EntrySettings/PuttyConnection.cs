namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// PuTTY (SSH, Telnet, raw) settings of an entry: <see cref="Connection.Putty"/>.
    /// </summary>
    public class PuttyConnection : BasePrivateKeySettings
    {
        /// <summary>Port; 0 means the default port of the sub mode.</summary>
        public int Port { get; set; }

        public string ProxyCredentialConnectionID { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyDomain { get; set; }

        public string ProxyPassword { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    // A terminal entry of PuTTY's kind (SSH by default): host and credentials on the entry, port and private key in
    // its PuTTY settings. The embedded SSH terminal opens its SSH sub-mode.
    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int SSHDefaultPort = 22;

        public PuttyConnectionTypeDescriptor()
            : base("PuTTY (SSH terminal)", ConnectionType.Putty, SvgNames.SshTerminal)
        {
            this.SupportEmbedded = true;
            this.SupportOpen = true;
            this.SupportPing = true;
            this.SupportPrivateKey = true;
            this.SupportCredentials = true;
            this.ConnectionCategory = ConnectionCategory.Terminal;
        }

        public override string[] Keywords => new[] { "PUTTY", "SSH", "TERMINAL" };

        public override int GetDefaultPort(Connection connection) => SSHDefaultPort;

        public override string GetHost(Connection connection) => connection?.Host;

        public override string GetHostDomain(Connection connection) => connection?.HostDomain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.HostPassword;

        public override int GetHostPort(Connection connection) => connection?.Putty?.Port > 0 ? connection.Putty.Port : SSHDefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.HostUserName;

        public override DataPrivateKey GetPrivateKey(Connection connection) => connection?.Putty?.ToPrivateKey();

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
                connection.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
                connection.HostDomain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.HostPassword = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection?.Putty != null && port >= 0)
                connection.Putty.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
                connection.HostUserName = userName;
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            connection?.Putty?.SetPrivateKey(dataPrivateKey);
        }
    }
}

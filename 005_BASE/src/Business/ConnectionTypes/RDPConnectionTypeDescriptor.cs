/*
 * Describes configured RDP entries. Host and port are read from and written to the entry's own
 * Host and HostPort, while user name, domain and password go to connection.RDP. Every getter
 * returns null or -1 for a null connection, and every setter then does nothing, with
 * SetHostPassword reporting false. The entry opens externally only, never embedded.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>Microsoft Remote Desktop (RDP): host and port on the entry, credentials in <see cref="Connection.RDP"/>; opened by an outside client.</summary>
    public class RDPConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Port stored as 0 by SetHostPort and read back from 0 by GetHostPort.
        /// </summary>
        public const int DefaultPort = 3389;

        public RDPConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_RDPConfigured, ConnectionType.RDPConfigured, SvgNames.RDP)
        {
            this.SupportExternal = true;
            this.SupportEmbedded = false;
            this.SupportConnectionOverrides = true;
            this.SupportFullscreen = true;
            this.SupportPing = true;
            this.SupportNetworkScan = true;
            this.SupportSecureGatewayUsage = true;
            this.SupportLogOff = true;
            this.SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.External;
        }

        public override string DefaultOS => "Windows";

        public override string[] Keywords => new[] { "RDP", "Remote Desktop", "Terminal Services", "Microsoft" };

        public override int GetDefaultPort(Connection connection) => DefaultPort;

        public override string GetHost(Connection connection) => connection?.Host;

        /// <summary>
        /// Domain, user name and password all come from the RDP settings, not from the entry's own
        /// host credential fields.
        /// </summary>
        public override string GetHostDomain(Connection connection) => connection?.RDP.Domain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.RDP.Password;

        /// <summary>
        /// A HostPort of 0 or less reads as 3389; -1 means there is no connection.
        /// </summary>
        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.HostPort > 0 ? connection.HostPort : DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.RDP.UserName;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.Host = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.RDP.Domain = domain;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.RDP.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection != null)
            {
                // Setting 3389 stores 0, and GetHostPort still returns 3389. Any other value, even
                // 0 or a negative one, is stored as given, and a non-positive value also reads
                // back as 3389.
                connection.HostPort = port == DefaultPort ? 0 : port;
            }
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.RDP.UserName = userName;
            }
        }
    }
}

/*
 * Describes PuTTY entries by mapping the generic host, port, credential and private-key calls onto
 * Connection fields. The host lives in Url, the credentials in the entry's HostUserName,
 * HostDomain and HostPassword, and the port and key in connection.Putty. SubMode picks the
 * protocol, which sets the default port and decides whether a session runs in the built-in
 * terminal or in the external program. A port equal to the default is stored as 0, so GetHostPort
 * and SetHostPort must be used as a pair.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// PuTTY (SSH, Telnet, rlogin, raw): the host is the entry's URL, the credentials its host credentials; the
    /// putty program opens it, or the built-in terminal for SSH.
    /// </summary>
    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Default for every sub mode except Telnet, including rlogin and raw.
        /// </summary>
        public const int DefaultSshPort = 22;
        /// <summary>
        /// Used only when SubMode is 2.
        /// </summary>
        public const int DefaultTelnetPort = 23;

        /// <summary>
        /// Marks the type as a terminal with the SSH sub-category that supports embedding, ping and
        /// private keys; Application holds the same string passed to
        /// GetOpenedConnectionsFromProcess below.
        /// </summary>
        public PuttyConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Putty, ConnectionType.Putty, SvgNames.Putty)
        {
            this.ConnectionCategory = ConnectionCategory.Terminal;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.SSH;
            this.SupportEmbedded = true;
            this.SupportConnectionOverrides = true;
            this.SupportPing = true;
            this.SupportPrivateKey = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.Process;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.Supported;
            this.Application = "putty";
            this.SupportedApplications = new[] { "PuTTY" };
        }

        public override string DefaultOS => "Linux";

        public override string[] Keywords => new[] { "PUTTY", "SSH", "TELNET", "RLOGIN", "RAW" };

        /// <summary>
        /// A null connection also gets 22, since only SubMode 2 switches to 23.
        /// </summary>
        public override int GetDefaultPort(Connection connection) => connection != null && connection.SubMode == 2 ? DefaultTelnetPort : DefaultSshPort;

        /// <summary>
        /// Null in, null out; the getters and setters below treat a null connection the same way.
        /// </summary>
        public override string GetHost(Connection connection) => connection == null ? null : BusinessHelper.TrimPort(connection.Url);

        public override string GetHostDomain(Connection connection) => connection?.HostDomain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.HostPassword;

        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                return -1;
            }

            // A stored 0 or a negative port means the default, e.g. Port 0 with SubMode 2 returns
            // 23; -1 above means there is no connection.
            return connection.Putty.Port > 0 ? connection.Putty.Port : this.GetDefaultPort(connection);
        }

        public override string GetHostUserName(Connection connection) => connection?.HostUserName;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess("putty");

        /// <summary>
        /// Unlike GetHost, returns the whole Url untrimmed, and an empty string rather than null
        /// when there is no connection.
        /// </summary>
        public override string GetParameter(Connection connection) => connection?.Url ?? string.Empty;

        public override DataPrivateKey GetPrivateKey(Connection connection) => connection?.Putty.ToPrivateKey();

        /// <summary>0: the PuTTY program, 1: SSH in the built-in terminal, 2: Telnet, 3: rlogin, 4: raw.</summary>
        public override string[] GetSubModes() => new[] { "PuTTY", "SSH", "Telnet", "Rlogin", "Raw" };

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                // Overwrites the entire Url with the given host.
                connection.Url = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.HostDomain = domain;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.HostPassword = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection != null)
            {
                // Storing 0 for the default ties the port to the sub mode: setting 23 with SubMode
                // 2 stores 0, so after a switch to SubMode 1 GetHostPort reads 22, while setting
                // 22 under SubMode 2 stores 22 explicitly.
                connection.Putty.Port = port == this.GetDefaultPort(connection) ? 0 : port;
            }
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.HostUserName = userName;
            }
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            connection?.Putty.SetPrivateKey(dataPrivateKey);
        }

        /// <summary>Only SSH runs in the built-in terminal.</summary>
        public override bool SupportEmbeddedInSubMode(int subMode) => subMode == 1;

        /// <summary>
        /// The inverse of SupportEmbeddedInSubMode, so each sub mode runs in exactly one of the two
        /// places.
        /// </summary>
        public override bool SupportExternalInSubMode(int subMode) => subMode != 1;
    }
}

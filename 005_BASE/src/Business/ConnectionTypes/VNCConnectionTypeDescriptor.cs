/*
 * Describes VNC entries, keeping host, port, domain, user name and both passwords in
 * connection.VNC. Which password is read or written depends on whether MsUser is set, so the user
 * name must be set before the password. The protected constructor lets derived descriptors reuse
 * every setting under their own name, type and icon. Unlike the other descriptors, the default
 * port is stored as itself rather than as 0.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>
    /// VNC: host, port and passwords in <see cref="Connection.VNC"/>. Apple Remote Desktop derives from it (same
    /// settings, account logon instead of the VNC password).
    /// </summary>
    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VNCConnectionTypeDescriptor()
            : this(BusinessResources.ConnectionType_VNC, ConnectionType.VNC, SvgNames.VNC)
        {
        }

        /// <summary>
        /// Holds all the capability flags, so the public constructor and subclasses share them.
        /// </summary>
        protected VNCConnectionTypeDescriptor(string name, ConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportConnectionOverrides = true;
            this.SupportFullscreen = true;
            this.SupportPing = true;
            this.SupportNetworkScan = true;
            this.SupportLogCloseEmbedded = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.Supported;
        }

        public override string[] Keywords => new[] { "VNC", "RFB", "TightVNC", "UltraVNC", "RealVNC" };

        public override int GetDefaultPort(Connection connection) => VNCConnection.DefaultPort;

        public override string GetHost(Connection connection) => connection?.VNC.Host;

        public override string GetHostDomain(Connection connection) => connection?.VNC.MsDomain;

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            // For example, MsUser "" returns VNC.Password, while MsUser "admin" returns
            // MsPassword.
            return string.IsNullOrEmpty(connection.VNC.MsUser) ? connection.VNC.Password : connection.VNC.MsPassword;
        }

        /// <summary>
        /// A stored port of 0 or less reads as VNCConnection.DefaultPort; -1 means there is no
        /// connection.
        /// </summary>
        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.VNC.Port > 0 ? connection.VNC.Port : VNCConnection.DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.VNC.MsUser;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.VNC.Host = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.VNC.MsDomain = domain;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            // Uses the same MsUser test as GetHostPassword, so a password set while MsUser is
            // empty lands in VNC.Password and is no longer returned once a user name is set
            // afterwards.
            if (string.IsNullOrEmpty(connection.VNC.MsUser))
            {
                connection.VNC.Password = password;
            }
            else
            {
                connection.VNC.MsPassword = password;
            }

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection != null)
            {
                // A port of 0 or less is replaced by VNCConnection.DefaultPort before it is
                // stored, so after this call the field never holds 0.
                connection.VNC.Port = port > 0 ? port : VNCConnection.DefaultPort;
            }
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.VNC.MsUser = userName;
            }
        }
    }
}

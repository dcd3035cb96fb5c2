/*
 * Describes Wayk entries, keeping host, port, user name and password in connection.Wayk; the
 * domain is not mapped here. The entry opens embedded only, never externally. The port follows the
 * RDP rule: the default is stored as 0 and read back as 4489.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>Wayk Now: host (or Wayk ID), port and credentials in <see cref="Connection.Wayk"/>; opened embedded.</summary>
    public class WaykConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Returned whenever the stored port is 0 or negative.
        /// </summary>
        public const int DefaultPort = 4489;

        public WaykConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Wayk, ConnectionType.Wayk, SvgNames.Wayk)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportConnectionOverrides = false;
            this.SupportFullscreen = true;
        }

        public override string[] Keywords => new[] { "Wayk", "Wayk Now", "Remote support" };

        public override int GetDefaultPort(Connection connection) => DefaultPort;

        public override string GetHost(Connection connection) => connection?.Wayk.Host;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.Wayk.Password;

        /// <summary>
        /// For example, Wayk.Port 0 returns 4489 and Wayk.Port 5000 returns 5000; -1 means there is
        /// no connection.
        /// </summary>
        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.Wayk.Port > 0 ? connection.Wayk.Port : DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.Wayk.Username;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.Wayk.Host = host;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Wayk.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection != null)
            {
                // Setting 4489 stores 0, so only a non-default port is kept; any other value,
                // including 0 or a negative one, is stored as given.
                connection.Wayk.Port = port == DefaultPort ? 0 : port;
            }
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.Wayk.Username = userName;
            }
        }
    }
}

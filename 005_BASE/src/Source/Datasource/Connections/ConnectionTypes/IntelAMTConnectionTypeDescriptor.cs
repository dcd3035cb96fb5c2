/*
 * An embedded, built-in management type with ping support and no overrides, keeping host and port
 * in its Intel settings. The stored host text may carry a port, so the getters and setters pass it
 * through BusinessHelper.TrimPort and BuildHost. The port is also kept in its own Port field.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class IntelAMTConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IntelAMTConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_IntelAMT, Daldevel.RemoteDesktopManager.ConnectionType.Intel, SvgNames.IntelAMT)
        {
            this.SupportAfterDisconnectEvent = true;
            this.SupportExternal = false;
            this.SupportEmbedded = true;
            this.SupportPing = true;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = false;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "VPRO" };
            }
        }

        /// <summary>
        /// Returns the stored host after BusinessHelper.TrimPort, so GetHost and GetHostWithPort
        /// can differ when Host holds a port.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return BusinessHelper.TrimPort(connection.Intel.Host);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Intel.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Intel.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Intel.Username;
        }

        /// <summary>
        /// Appends the port only when it is positive, e.g. Host "amt01" and Port 8080 give
        /// "amt01:8080"; a Port of 0 or less returns Host unchanged.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            if (connection.Intel.Port > 0)
            {
                return connection.Intel.Host + ":" + connection.Intel.Port;
            }
            return connection.Intel.Host;
        }

        /// <summary>
        /// Matches on connection type alone; the sub-type argument is ignored.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            if (base.ConnectionType != connectionType)
            {
                return false;
            }
            return true;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Intel.Host = BusinessHelper.TrimPort(host);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Intel.Password = password;
            return true;
        }

        /// <summary>
        /// The host goes through TrimPort, then BuildHost with the new port, then SetHost, which
        /// applies TrimPort again before storing. The new value is finally written to Port.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            this.SetHost(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Intel.Host), port));
            connection.Intel.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Intel.Username = userName;
        }

        /// <summary>
        /// Unlike SetHost, stores the text without TrimPort, so a host:port value is kept whole.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Intel.Host = host;
        }
    }
}

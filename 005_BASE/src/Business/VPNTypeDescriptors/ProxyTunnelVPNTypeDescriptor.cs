/*
 * Describes the dedicated proxy tunnel VPN type, opened by VPNProxyTunnelOpener. Its host and
 * credentials sit in the entry's ProxyTunnel settings rather than in the VPN fields. No domain
 * accessors are overridden here.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ProxyTunnelVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ProxyTunnelVPNTypeDescriptor()
          : base(BusinessResources.VPNApplication_ProxyTunnel, SvgNames.ProxyTunnel)
        {
            Category = VPNTypeCategory.DedicatedWithCredentials;
        }

        public override VPNApplication Application => VPNApplication.ProxyTunnel;

        public override bool SupportCredentials => true;

        /// <summary>
        /// The dynamic port is written into the tunnel's local port by SetDynamicPort.
        /// </summary>
        public override bool SupportDynamicPort => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNProxyTunnelOpener();
        }

        public override string GetHost(Connection connection)
        {
            // A null connection yields null. A non-null connection is assumed to carry ProxyTunnel
            // settings.
            return connection?.ProxyTunnel.Host;
        }

        /// <summary>
        /// Always returns a new empty array, so opened tunnels are not reported here.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[] { };
        }

        public override string GetPassword(Connection connection)
        {
            return connection?.ProxyTunnel.Password;
        }

        public override string GetUserName(Connection connection)
        {
            return connection?.ProxyTunnel.Username;
        }

        /// <summary>
        /// Ports of zero or below are ignored. Any positive value, such as 1080, replaces LocalPort
        /// outright, with no port-forward list involved as there is in the native SSH type.
        /// </summary>
        public override void SetDynamicPort(Connection vpn, int port)
        {
            if (port <= 0)
            {
                return;
            }

            vpn.ProxyTunnel.LocalPort = port;
        }

        /// <summary>
        /// The setters change nothing when the connection is null.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.ProxyTunnel.Host = host;
            }
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection != null)
            {
                connection.ProxyTunnel.Password = password;
            }
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.ProxyTunnel.Username = userName;
            }
        }
    }
}

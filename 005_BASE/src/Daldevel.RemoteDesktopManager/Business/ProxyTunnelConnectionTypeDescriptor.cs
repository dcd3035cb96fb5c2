/*
 * Describes the proxy tunnel connection type, which stores proxy host, port, user name and
 * password in connection.ProxyTunnel. The default port depends on the proxy type. SetHostWithPort
 * splits a combined host string between SetHost and SetHostPort so that each of their guards
 * applies. The constructor enables embedded and pre-connect use and logon without credentials, and
 * closes the connection log when the connection exits.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ProxyTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// 80 and 1080 are the standard ports for HTTP and SOCKS proxies, and GetDefaultPort
        /// returns one of them.
        /// </summary>
        public const int HTTP_DEFAULT_PORT = 80;

        public const int SOCKS_DEFAULT_PORT = 1080;

        public ProxyTunnelConnectionTypeDescriptor() : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.VPNApplication_ProxyTunnel, Daldevel.RemoteDesktopManager.ConnectionType.ProxyTunnel, Daldevel.RemoteDesktopManager.Managers.SvgNames.ProxyTunnel)
        {
            base.SupportEmbedded = true;
            base.SupportPreConnect = true;
            base.SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.CloseLogWhenConnectionExit;
            base.SupportNoCredentialLogon = true;
        }

        public override string[] Keywords => new[] { "PROXY", "SOCKS", "TUNNEL" };

        public override int GetDefaultPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            // Only the HTTP proxy type gets 80. Every other ProxyType value, not just SOCKS, falls
            // back to 1080.
            if (connection.ProxyTunnel.ProxyType == Daldevel.RemoteDesktopManager.ProxyTunnelType.HTTP)
            {
                return HTTP_DEFAULT_PORT;
            }
            return SOCKS_DEFAULT_PORT;
        }

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.ProxyTunnel.ProxyHost;
        }
        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return connection.ProxyTunnel.Password;
        }
        public override int GetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.ProxyTunnel.ProxyPort;
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.ProxyTunnel.Username;
        }

        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
                return;
            connection.ProxyTunnel.ProxyHost = host;
        }
        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            if (connection == null)
                return false;
            connection.ProxyTunnel.Password = password;
            return true;
        }

        public override void SetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection, int port)
        {
            if (connection == null)
                return;
            // Negative ports are ignored and the stored ProxyPort is kept; for example,
            // SetHostPort(connection, -1) leaves a stored 8080 in place. Zero is still accepted.
            if (port < 0)
                return;

            connection.ProxyTunnel.ProxyPort = port;
        }
        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string username)
        {
            if (connection == null)
                return;
            connection.ProxyTunnel.Username = username;
        }
        public override void SetHostWithPort(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            // Host and port are written separately, so a negative result from ExtractPort leaves
            // the current ProxyPort in place while the host is still replaced by the trimmed part.
            SetHost(connection, BusinessHelper.TrimPort(host));
            SetHostPort(connection, BusinessHelper.ExtractPort(host));
        }
    }
}

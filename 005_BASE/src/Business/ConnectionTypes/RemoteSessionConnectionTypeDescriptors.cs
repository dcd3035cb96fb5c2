using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Microsoft Remote Desktop (RDP): host and port of the entry, credentials in its RDP settings; opened by FreeRDP.</summary>
    public class RDPConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int DefaultPort = 3389;

        public RDPConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_RDPConfigured, ConnectionType.RDPConfigured, SvgNames.RDP)
        {
            this.ConnectionCategory = ConnectionCategory.RemoteConnection;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Remote;
            this.IsGeneral = true;
            this.SupportConnectionOverrides = true;
            this.SupportFullscreen = true;
            this.SupportLogOff = true;
            this.SupportPing = true;
            this.SupportPreConnect = true;
            this.SupportSecureGatewayUsage = true;
            this.SupportParentHypervisorHost = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.Process;
            this.SupportedApplications = new[] { "FreeRDP", "rdesktop", "Remmina" };
            this.Application = "xfreerdp";
        }

        public override string DefaultOS => "Windows";

        public override string[] Keywords => new[] { "RDP", "MICROSOFT", "TERMINAL SERVICES", "WINDOWS", "FREERDP" };

        public override int GetDefaultPort(Connection connection) => DefaultPort;

        public override string GetHost(Connection connection) => connection?.Host;

        public override string GetHostDomain(Connection connection) => connection?.RDP.Domain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.RDP.Password;

        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.HostPort > 0 ? connection.HostPort : DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.RDP.UserName;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess("xfreerdp");

        public override string GetParameter(Connection connection) => connection == null ? string.Empty : this.GetHostWithPort(connection);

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

    /// <summary>VNC: host, port and passwords in the entry's VNC settings; shown embedded or in vncviewer.</summary>
    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VNCConnectionTypeDescriptor()
            : this(BusinessResources.ConnectionType_VNC, ConnectionType.VNC, SvgNames.VNC)
        {
            this.SupportedApplications = new[] { "vncviewer" };
            this.Application = "vncviewer";
        }

        protected VNCConnectionTypeDescriptor(string name, ConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
            this.ConnectionCategory = ConnectionCategory.RemoteConnection;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Remote;
            this.IsGeneral = true;
            this.SupportEmbedded = true;
            this.SupportConnectionOverrides = true;
            this.SupportFullscreen = true;
            this.SupportPing = true;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.Supported;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.Process;
        }

        public override string[] Keywords => new[] { "VNC", "TIGERVNC", "TIGHTVNC", "REALVNC", "ULTRAVNC" };

        public override int GetDefaultPort(Connection connection) => VNCConnection.DefaultPort;

        public override string GetHost(Connection connection) => connection?.VNC.Host;

        public override string GetHostDomain(Connection connection) => connection?.VNC.MsDomain;

        /// <summary>The VNC password, or the account's password when the server asks for an account.</summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return string.IsNullOrEmpty(connection.VNC.MsUser) ? connection.VNC.Password : connection.VNC.MsPassword;
        }

        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.VNC.Port > 0 ? connection.VNC.Port : VNCConnection.DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.VNC.MsUser;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess("vncviewer");

        public override string GetParameter(Connection connection) => connection == null ? string.Empty : this.GetHostWithPort(connection);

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

    /// <summary>Apple Remote Desktop (Screen Sharing): a VNC session with the Mac account's credentials.</summary>
    public class AppleRemoteDesktopConnectionTypeDescriptor : VNCConnectionTypeDescriptor
    {
        public AppleRemoteDesktopConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_AppleRemoteDesktop, ConnectionType.AppleRemoteDesktop, SvgNames.AppleRemoteDesktop)
        {
            this.SupportExternal = false;
        }

        public override string DefaultOS => "macOS";

        public override string[] Keywords => new[] { "ARD", "APPLE", "MAC", "SCREEN SHARING" };

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.VNC.MsPassword;

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.VNC.MsPassword = password;
            return true;
        }
    }

    /// <summary>Wayk Now: host (or Wayk ID), port and credentials in the entry's Wayk settings; shown embedded.</summary>
    public class WaykConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int DefaultPort = 4489;

        public WaykConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Wayk, ConnectionType.Wayk, SvgNames.Wayk)
        {
            this.ConnectionCategory = ConnectionCategory.RemoteControl;
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportConnectionOverrides = true;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.Supported;
        }

        public override string[] Keywords => new[] { "WAYK", "NOW", "REMOTE CONTROL" };

        public override int GetDefaultPort(Connection connection) => DefaultPort;

        public override string GetHost(Connection connection) => connection?.Wayk.Host;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.Wayk.Password;

        public override int GetHostPort(Connection connection) => connection == null ? -1 : connection.Wayk.Port > 0 ? connection.Wayk.Port : DefaultPort;

        public override string GetHostUserName(Connection connection) => connection?.Wayk.Username;

        public override string GetParameter(Connection connection) => connection?.Wayk.Host ?? string.Empty;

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

    /// <summary>Web page (http/https): the URL and the login filled in the page; embedded browser or the desktop's browser.</summary>
    public class WebBrowserConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WebBrowserConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_WebBrowser, ConnectionType.WebBrowser, SvgNames.WebBrowser)
        {
            this.ConnectionCategory = ConnectionCategory.WebBrowser;
            this.IsGeneral = true;
            this.SupportEmbedded = true;
            this.SupportConnectionOverrides = true;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.Supported;
        }

        public override string[] Keywords => new[] { "HTTP", "HTTPS", "URL", "WEB", "BROWSER" };

        public override string GetHost(Connection connection)
        {
            string url = connection?.WebBrowserUrl;
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) ? uri.Host : url;
        }

        public override string GetHostDomain(Connection connection) => connection?.Web.Domain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.Web.Password;

        public override int GetHostPort(Connection connection)
        {
            string url = connection?.WebBrowserUrl;
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) && !uri.IsDefaultPort ? uri.Port : -1;
        }

        public override string GetHostUrl(Connection connection) => connection?.WebBrowserUrl;

        public override string GetHostUserName(Connection connection) => connection?.Web.UserName;

        public override string GetParameter(Connection connection) => connection?.WebBrowserUrl ?? string.Empty;

        public override string GetUrl(Connection connection) => connection?.WebBrowserUrl;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.WebBrowserUrl = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.Web.Domain = domain;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Web.Password = password;
            return true;
        }

        public override void SetHostUrl(Connection connection, string url) => this.SetHost(connection, url);

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.Web.UserName = userName;
            }
        }
    }

    /// <summary>TeamViewer: the partner ID and password of the entry; the TeamViewer program connects.</summary>
    public class TeamViewerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string ProcessName = "teamviewer";

        public TeamViewerConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_TeamViewer, ConnectionType.TeamViewer, SvgNames.TeamViewer)
        {
            this.ConnectionCategory = ConnectionCategory.RemoteControl;
            this.SupportCredentials = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.Process;
            this.Application = ProcessName;
            this.SupportedApplications = new[] { "TeamViewer" };
        }

        public override string[] Keywords => new[] { "TEAMVIEWER", "REMOTE CONTROL", "SUPPORT" };

        public override string GetHost(Connection connection) => connection?.TeamViewer.ID;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.TeamViewer.Password;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess(ProcessName);

        public override string GetParameter(Connection connection) => connection?.TeamViewer.ID ?? string.Empty;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.TeamViewer.ID = host;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.TeamViewer.Password = password;
            return true;
        }
    }

    /// <summary>
    /// PuTTY (SSH, Telnet, rlogin, raw): the host is the entry's URL, the credentials its host credentials; the
    /// putty program opens it, or the built-in terminal for SSH.
    /// </summary>
    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int DefaultSshPort = 22;
        public const int DefaultTelnetPort = 23;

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

        public override int GetDefaultPort(Connection connection) => connection != null && connection.SubMode == 2 ? DefaultTelnetPort : DefaultSshPort;

        public override string GetHost(Connection connection) => connection == null ? null : BusinessHelper.TrimPort(connection.Url);

        public override string GetHostDomain(Connection connection) => connection?.HostDomain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.HostPassword;

        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                return -1;
            }

            return connection.Putty.Port > 0 ? connection.Putty.Port : this.GetDefaultPort(connection);
        }

        public override string GetHostUserName(Connection connection) => connection?.HostUserName;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess("putty");

        public override string GetParameter(Connection connection) => connection?.Url ?? string.Empty;

        public override DataPrivateKey GetPrivateKey(Connection connection) => connection?.Putty.ToPrivateKey();

        /// <summary>0: the PuTTY program, 1: SSH in the built-in terminal, 2: Telnet, 3: rlogin, 4: raw.</summary>
        public override string[] GetSubModes() => new[] { "PuTTY", "SSH", "Telnet", "Rlogin", "Raw" };

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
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

        public override bool SupportExternalInSubMode(int subMode) => subMode != 1;
    }
}

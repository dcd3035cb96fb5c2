/*
 * Describes the PowerShell connection type, which keeps host, port, domain, user name, password
 * and a command in connection.PowerShell and maps the generic accessors straight onto those
 * fields. The launch parameter is that Command, and opened sessions are found through the base
 * helper by the process name powershell. The constructor puts the type in the Misc category and
 * enables pre-connect, external, embedded and built-in modes, credentials, overrides and run-as.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class PowerShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// APPLICATION_FILE_NAME and PROCESS_NAME differ only by the ".exe" suffix. PROCESS_NAME is
        /// the form passed to GetOpenedConnectionsFromProcess.
        /// </summary>
        public const string APPLICATION_FILE_NAME = "powershell.exe";
        public const string APPLICATION_NAME = "PowerShell";
        public const string PROCESS_NAME = "powershell";

        public PowerShellConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_PowerShell, Daldevel.RemoteDesktopManager.ConnectionType.PowerShell, Daldevel.RemoteDesktopManager.Managers.SvgNames.PowerShell)
        {
            base.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Misc;
            base.IsMisc = true;
            base.SupportPreConnect = true;
            base.SupportExternal = true;
            base.SupportEmbedded = true;
            base.SupportCredentialRepository = true;
            base.SupportCredentials = true;
            base.SupportBuiltIn = true;
            base.SupportConnectionOverrides = true;
            base.SupportRunAs = true;

            RegisterInstallationPaths();
        }

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.PowerShell.Host;
        }
        public override string GetHostDomain(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.PowerShell.Domain;
        }
        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return connection.PowerShell.Password;
        }
        public override int GetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            // The port is a field separate from Host, and within this descriptor only SetHostPort
            // writes it.
            return connection.PowerShell.Port;
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.PowerShell.UserName;
        }
        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.PowerShell.Command;
        }

        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            // Host passes through HelperService.TrimPort, and nothing is extracted from it for the
            // port: whatever TrimPort removes is discarded and Port keeps its value until
            // SetHostPort is called. This uses Managers.BusinessManager.HelperService, not the
            // static BusinessHelper used by other descriptors.
            connection.PowerShell.Host = Managers.BusinessManager.HelperService.TrimPort(host);
        }
        public override void SetHostDomain(Daldevel.RemoteDesktopManager.Business.Connection connection, string domain)
        {
            connection.PowerShell.Domain = domain;
        }
        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            connection.PowerShell.Password = password;
            return true;
        }
        public override void SetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection, int port)
        {
            connection.PowerShell.Port = port;
        }
        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string userName)
        {
            connection.PowerShell.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}

/*
 * Describes a virtual-machine console type with host, domain and credentials stored in its HyperV
 * settings and no external launch. It can supply a parent hypervisor entry:
 * GetParentHypervisorHost builds a temporary embedded connection of type ConnectionType.PowerShell
 * that carries the source's host and credentials. Running console windows are found by process
 * name.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HyperVConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "vmconnect.exe";
        public const string APPLICATION_NAME = "Hyper-V";
        public const string PROCESS_NAME = "vmconnect";

        public HyperVConsoleConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_HyperV, Daldevel.RemoteDesktopManager.ConnectionType.HyperV, SvgNames.HyperV)
        {
            this.SupportConnectionOverrides = true;
            this.ConnectionCategory = ConnectionCategory.VirtualMachine;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportParentHypervisorHost = true;
            this.SupportExternal = false;

            RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "VM", "MICROSOFT" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.HyperV.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.HyperV.Domain;
        }

        /// <summary>
        /// The resolving flag is not consulted.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.HyperV.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.HyperV.UserName;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        /// <summary>
        /// Joins host and machine name with " / ", e.g. Host "hv01" and MachineName "web" give
        /// "hv01 / web".
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.HyperV.Host + " / " + connection.HyperV.MachineName;
        }

        /// <summary>
        /// Returns null for a null connection. Otherwise it clones the entry with the flags (true,
        /// false) and gives the clone a fresh ID, so it stays distinct from the source. The clone
        /// is then turned into an embedded ConnectionType.PowerShell connection.
        /// </summary>
        public override Connection GetParentHypervisorHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            Connection tempConnection = connection.Clone(true, false);
            tempConnection.ID = System.Guid.NewGuid();
            tempConnection.ConnectionType = ConnectionType.PowerShell;
            tempConnection.OpenEmbedded = true;

            // Host and credential values, including the credential entry link and its dynamic
            // value, are copied from the source after the type has been switched.
            tempConnection.Host = connection.Host;
            tempConnection.HostUserName = connection.HostUserName;
            tempConnection.HostDomain = connection.HostDomain;
            tempConnection.HostPassword = connection.HostPassword;
            tempConnection.CredentialConnectionID = connection.CredentialConnectionID;
            tempConnection.CredentialDynamicValue = connection.CredentialDynamicValue;

            return tempConnection;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.HyperV.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.HyperV.Domain = domain;
        }

        /// <summary>
        /// Always returns true once the password is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.HyperV.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.HyperV.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}

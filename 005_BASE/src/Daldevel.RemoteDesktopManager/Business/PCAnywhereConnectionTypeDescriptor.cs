/*
 * Describes the deprecated PC Anywhere connection type, which stores a host and a file name in
 * connection.PCAnywhere and disables credentials and the credential repository. Opened sessions
 * are found by passing the process name awrem32 to the base helper. The launch parameter is the
 * stored FileName rather than the host.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class PCAnywhereConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// These constants name the executable, a display name and the process name used by
        /// GetOpenedConnections. PROCESS_NAME is the file name without ".exe".
        /// </summary>
        public const string APPLICATION_FILE_NAME = "awrem32.exe";
        public const string APPLICATION_NAME = "PC Anywhere";
        public const string PROCESS_NAME = "awrem32";

        public PCAnywhereConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_PCAnywhere, Daldevel.RemoteDesktopManager.ConnectionType.PCAnywhere, Daldevel.RemoteDesktopManager.Managers.SvgNames.PCAnywhere)
        {
            base.SupportCredentialRepository = false;
            base.SupportCredentials = false;
            base.IsDeprecated = true;

            RegisterInstallationPaths();
        }

        public override string[] Keywords => new[] { "SYMANTEC", "NORTON" };

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.PCAnywhere.Host;
        }
        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.PCAnywhere.FileName;
        }

        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
                return;
            connection.PCAnywhere.Host = host;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}

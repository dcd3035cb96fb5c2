/*
 * An external-only receiver type with pre-connect and overrides enabled, whose host is the Server
 * field of its HpRGS settings. Running sessions are found by the receiver's process name.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HpRGSConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_EXECUTABLE = "rgreceiver.exe";
        public const string APPLICATION_NAME = @"HP Remote Graphics Receiver";
        public const string PROCESS_NAME = "rgreceiver";
        private const string DEFAULT_PATH = @"Hewlett-Packard\Remote Graphics Receiver";

        public HpRGSConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_HpRgs, Daldevel.RemoteDesktopManager.ConnectionType.HpRGS, SvgNames.HpRGS)
        {
            this.SupportExternal = true;
            this.SupportPreConnect = true;
            this.SupportConnectionOverrides = true;

            RegisterInstallationPaths();
        }

        /// <summary>
        /// The installation-path list is cleared before registering again, so a culture change
        /// rebuilds the list instead of appending duplicate entries.
        /// </summary>
        public override void CultureChanged()
        {
            InstallationPathInfoList.Clear();
            RegisterInstallationPaths();
        }

        /// <summary>
        /// GetHost and SetHost read and write Server directly, with no parsing.
        /// </summary>
        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.HpRGS.Server;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            connection.HpRGS.Server = host;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}

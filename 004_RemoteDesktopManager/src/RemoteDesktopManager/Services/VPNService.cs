/*
 * Exposes VPN handling as a service by forwarding every member to the static VPNManager, holding
 * no state of its own.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
    using Daldevel.RemoteDesktopManager.Managers;

    public class VPNService : IVPNService
    {
        public VPNTypeDescriptor[] Descriptors => VPNManager.Descriptors;

        public string ServiceName => "VPNService";

        /// <summary>
        /// The untyped interface view returns the same VPNManager array as the typed Descriptors
        /// property above.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => VPNManager.Descriptors;

        public bool CloseVPN(Connection connection, bool force) => VPNManager.CloseVPN(connection, force);

        public VPNTypeDescriptor Find(VPNApplication connectionType, string connectionSubType) => VPNManager.Find(connectionType, connectionSubType);

        public bool IsOpened(Connection connection) => VPNManager.IsOpened(connection);

        /// <summary>
        /// A null parameter, the default, is handed to the manager as is.
        /// </summary>
        public VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null) => VPNManager.OpenVPN(connection, parameter);

        public void ShowWaitVPN(int milliseconds) => VPNManager.ShowWaitVPN(milliseconds);
    }
}

/*
 * Opens, closes and queries VPN connections for an entry, and finds VPN type descriptors. Each
 * call forwards to the registered IVPNService, which is resolved anew every time, so this class
 * holds no connection state.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IVPNService (see ServiceContainer).
    public static class VPNService
    {
        public static IVPNService Instance => ServiceContainer.Resolve<IVPNService>();

        public static VPNTypeDescriptor[] Descriptors => Instance.Descriptors;

        public static bool CloseVPN(Connection connection, bool force) => Instance.CloseVPN(connection, force);

        /// <summary>
        /// Matches on both the VPNApplication and the sub-type string.
        /// </summary>
        public static VPNTypeDescriptor Find(VPNApplication application, string applicationSubType) => Instance.Find(application, applicationSubType);

        public static bool IsOpened(Connection connection) => Instance.IsOpened(connection);

        /// <summary>
        /// parameter defaults to null and is passed on; the VpnResult comes from the service.
        /// </summary>
        public static VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null) => Instance.OpenVPN(connection, parameter);

        /// <summary>
        /// The wait length is given in milliseconds and passed straight to the service.
        /// </summary>
        public static void ShowWaitVPN(int milliseconds) => Instance.ShowWaitVPN(milliseconds);
    }
}

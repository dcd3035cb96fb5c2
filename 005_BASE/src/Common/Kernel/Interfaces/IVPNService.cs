namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;

    /// <summary>The kinds of VPN and the opening and closing of an entry's VPN.</summary>
    public interface IVPNService : IBaseConnectionTypeService<VPNApplication, VPNTypeDescriptor>
    {
        bool CloseVPN(Connection connection, bool force);

        bool IsOpened(Connection connection);

        VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null);

        /// <summary>Waits <paramref name="milliseconds"/> with a progress message, while a VPN client connects.</summary>
        void ShowWaitVPN(int milliseconds);
    }
}

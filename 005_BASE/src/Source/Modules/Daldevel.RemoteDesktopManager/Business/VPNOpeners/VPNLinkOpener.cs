/*
 * Opens or closes a VPN by finding the entry whose ID is stored in VPNLinkMacID and handing that
 * entry to VPNService.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNLinkOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.VPNLink;

        public override bool Close(string vpnName, Connection connection)
        {
            var vpn = connection.VPN;
            // Close returns false when the ID is empty or the linked entry cannot be found.
            if (vpn.VPNLinkMacID != string.Empty)
            {
                var child = ConnectionService.FindConnection(vpn.VPNLinkMacID);
                if (child != null)
                {
                    return VPNService.CloseVPN(child, false);
                }
            }

            return false;
        }

        public override VpnResult Open(Connection connection, OpenConnectionParameter parameter = null)
        {
            var vpn = connection.VPN;
            if (vpn.VPNLinkMacID != string.Empty)
            {
                var child = ConnectionService.FindConnection(vpn.VPNLinkMacID);
                if (child != null)
                {
                    // A linked entry that is already open is not opened again. Open then falls
                    // through to a not-opened result that carries the current process and this
                    // entry's application and subtype.
                    if (!OpenedConnectionService.IsOpened(child))
                    {
                        return VPNService.OpenVPN(child, parameter);
                    }
                }
            }
            return new VpnResult(connection, connection, connection.Name, false, System.Diagnostics.Process.GetCurrentProcess(), connection.VPN.Application, connection.VPN.ApplicationSubType);
        }
    }
}

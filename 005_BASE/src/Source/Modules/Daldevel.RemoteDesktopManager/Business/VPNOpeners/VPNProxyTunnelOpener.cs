/*
 * Opens the entry as a proxy tunnel: the entry is cloned, the clone is retyped to ProxyTunnel with
 * an empty subtype and NewSession mode, and the clone is opened through ConnectionService. Close
 * does nothing and returns false.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNProxyTunnelOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.ProxyTunnel;

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var configuration = vpn.VPN;
            var tunnel = vpn.Clone();
            tunnel.ConnectionType = ConnectionType.ProxyTunnel;
            tunnel.ConnectionSubType = string.Empty;
            tunnel.VPN.Mode = VPNMode.NewSession;

            // VPN credential references are copied onto the clone only when a credential entry ID
            // is set.
            if (!string.IsNullOrEmpty(configuration.VPNCredentialConnectionID))
            {
                tunnel.VPN.VPNCredentialConnectionID = configuration.VPNCredentialConnectionID;
                tunnel.VPN.CredentialConnectionGroup = configuration.CredentialConnectionGroup;
                tunnel.VPN.CredentialDynamicDescription = configuration.CredentialDynamicDescription;
                tunnel.VPN.CredentialDynamicValue = configuration.CredentialDynamicValue;
                tunnel.VPN.PrivateVaultSearchString = configuration.PrivateVaultSearchString;
            }

            // The clone gets a new ConnectionEvents object in place of the one it had, before
            // overrides are applied.
            tunnel.Events = new ConnectionEvents();
            ConnectionOverrideService.ApplyOverride(tunnel, OverrideMode.OpenConnection);

            var result = ConnectionService.OpenConnection(tunnel);

            // A null open result is passed on as null. Otherwise success is reported under the
            // tunnel's name with no process.
            if (result == null)
            {
                return null;
            }

            return new VpnResult(tunnel, vpn, tunnel.Name, true, null, Application, ApplicationSubType);
        }

        public override bool Close(string vpnName, Connection vpn)
        {
            return false;
        }
    }
}

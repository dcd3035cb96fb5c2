/*
 * Opens an SSH-based VPN by turning a copy of the VPN entry into an SSH shell session and opening
 * it through the connection service, rather than launching an outside client. The result pairs
 * that copy with the original entry.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNSSHNativeOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.SSHNative;

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var vpnConnection = vpn.VPN;

            var connection = vpn.Clone(true, false);
            connection.ConnectionType = ConnectionType.SSHShell;
            // The copy has its own VPN disabled, so opening it does not start a VPN step of its
            // own.
            connection.VPN.Mode = VPNMode.Disable;

            // The credential-link fields are copied only when a credential entry ID is set;
            // otherwise the clone keeps what Clone gave it.
            if (!string.IsNullOrEmpty(vpnConnection.VPNCredentialConnectionID))
            {
                connection.VPN.VPNCredentialConnectionID = vpnConnection.VPNCredentialConnectionID;
                connection.VPN.CredentialConnectionGroup = vpnConnection.CredentialConnectionGroup;
                connection.VPN.CredentialDynamicDescription = vpnConnection.CredentialDynamicDescription;
                connection.VPN.CredentialDynamicValue = vpnConnection.CredentialDynamicValue;
            }

            Kernel.ConnectionOverrideService.ApplyOverride(connection, OverrideMode.VPNHost, true);

            var openedConnection = Kernel.ConnectionService.OpenConnection(connection, OpenConnectionMode.Default);

            // A null result from the connection service means nothing opened, and the caller gets
            // null.
            if (openedConnection == null)
            {
                return null;
            }

            return new VpnResult(connection, vpn, connection.Name, true, application: Application, applicationSubType: ApplicationSubType);
        }

        /// <summary>
        /// Returns false without closing anything.
        /// </summary>
        public override bool Close(string vpnName, Connection vpn)
        {
            return false;
        }
    }
}

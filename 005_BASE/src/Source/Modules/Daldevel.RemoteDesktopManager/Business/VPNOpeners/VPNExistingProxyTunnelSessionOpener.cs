/*
 * Existing-session opener that reports ExistingProxyTunnel; all its behaviour is inherited.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingProxyTunnelSessionOpener : VPNExistingSessionOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingProxyTunnel;
    }
}

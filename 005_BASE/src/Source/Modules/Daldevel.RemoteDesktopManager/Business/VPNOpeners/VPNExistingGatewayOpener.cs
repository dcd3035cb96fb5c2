/*
 * Opener for a gateway that needs nothing started or stopped. Open always reports success under
 * the entry's name with no process, and Close always returns true.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingGatewayOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingGateway;

        public override bool Close(string vpnName, Connection vpn)
        {
            return true;
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            return new VpnResult(vpn, vpn, vpn.Name, true, null, Application, ApplicationSubType);
        }
    }
}

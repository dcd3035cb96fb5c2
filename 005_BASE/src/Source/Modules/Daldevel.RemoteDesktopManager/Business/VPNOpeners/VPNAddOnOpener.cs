/*
 * Adapts an IVPNAddOn to the VPNOpener contract. Open and close are handed to the add-on together
 * with the entry's add-on properties, and the add-on's ID becomes the subtype.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNAddOnOpener : VPNOpener
    {
        public IVPNAddOn AddOn { get; private set; }

        public override VPNApplication Application => VPNApplication.AddOn;
        public override string ApplicationSubType => AddOn.AddOnID.ToString();

        public VPNAddOnOpener(IVPNAddOn vpnAddOn)
        {
            AddOn = vpnAddOn;
        }

        public override bool Close(string vpnName, Connection vpn)
        {
            return AddOn.Close(vpnName, vpn.VPN.AddOn.Properties);
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var result = AddOn.Open(vpn.VPN.AddOn.Properties);
            // A null answer from the add-on is passed on as null. Otherwise the add-on's name,
            // state and process are wrapped, with the subtype read from the entry rather than from
            // AddOnID.
            return result == null ? null : new VpnResult(vpn, vpn, result.VPNName, result.IsOpened, result.Process, VPNApplication.AddOn, vpn.VPN.ApplicationSubType);
        }
    }
}

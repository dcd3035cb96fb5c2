/*
 * Base contract for every VPN opener. Application names the kind handled, ApplicationSubType
 * defaults to empty, Open returns a VpnResult and Close reports success.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public abstract class VPNOpener
    {
        public abstract VPNApplication Application { get; }

        public virtual string ApplicationSubType => String.Empty;

        public abstract bool Close(string vpnName, Connection vpn);

        public abstract VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null);
    }
}

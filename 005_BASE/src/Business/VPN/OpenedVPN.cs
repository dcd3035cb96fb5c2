using System;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;

namespace Daldevel.RemoteDesktopManager.Business.VPN
{
    /// <summary>
    /// A VPN the program opened: which entry's settings it came from, the opener that closes it, and how many
    /// sessions still use it (a VPN shared by several sessions closes with the last one).
    /// </summary>
    public class OpenedVPN
    {
        public OpenedVPN(string key, Connection vpn, VPNOpener opener, VpnResult result)
        {
            this.Key = key;
            this.Vpn = vpn;
            this.Opener = opener;
            this.Result = result;
            this.OpenedAt = DateTime.Now;
            this.UseCount = 1;
        }

        /// <summary>Identifies the VPN: its kind and its name (see <c>VPNManager.GetKey</c>).</summary>
        public string Key { get; }

        public DateTime OpenedAt { get; }

        public VPNOpener Opener { get; }

        public VpnResult Result { get; }

        public int UseCount { get; set; }

        /// <summary>The entry whose VPN settings opened it.</summary>
        public Connection Vpn { get; }

        /// <summary>Whether the VPN still runs: a VPN kept by a process ends with it.</summary>
        public bool IsAlive => this.Result?.Process == null || !BusinessHelper.HasExited(this.Result.Process);
    }
}

using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Outcome of opening the VPN of an entry.
    public class VpnResult
    {
        // connection: the entry that carries the VPN (or the existing session used as VPN);
        // vpn: the entry the VPN was opened for; vpnName: name of the opened VPN (used to close it);
        // alreadyOpened: the VPN session existed before and is shared, so it is not closed with this entry.
        public VpnResult(Connection connection, Connection vpn, string vpnName, bool opened, Process process = null,
            VPNApplication application = VPNApplication.None, string applicationSubType = null, bool alreadyOpened = false)
        {
            this.Connection = connection;
            this.Vpn = vpn;
            this.VPNName = vpnName ?? string.Empty;
            this.Opened = opened;
            this.Process = process;
            this.Application = application;
            this.ApplicationSubType = applicationSubType ?? string.Empty;
            this.AlreadyOpened = alreadyOpened;
            this.ForceLocalhost = vpn?.VPN?.ForceLocalhostWithDynamicPort ?? DefaultBoolean.Default;
        }

        public Connection Connection { get; }

        public Connection Vpn { get; }

        public string VPNName { get; }

        public bool Opened { get; set; }

        public Process Process { get; set; }

        public VPNApplication Application { get; }

        public string ApplicationSubType { get; }

        public bool AlreadyOpened { get; }

        // Whether the entry must then be reached through localhost (tunnel with a dynamic port).
        public DefaultBoolean ForceLocalhost { get; set; }
    }
}

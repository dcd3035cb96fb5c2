namespace Daldevel.RemoteDesktopManager
{
    // Kind of VPN (or tunnel) opened before a session; stored with the entry's VPN settings.
    public enum VPNApplication
    {
        UnknownVPN = -1,
        None = 0,
        Custom = 1,
        Microsoft = 2,
        Cisco = 3,
        Apple = 4,
        SonicWall = 5,
        Pulse = 6,
        GlobalProtect = 7,
        PanGPA = 8,
        PanWatchdog = 9,
        Pritunl = 10,
        AddOn = 11,
        VPNLink = 12,
        ExistingSession = 13,
        ExistingSSH = 14,
        ExistingGateway = 15,
        ExistingProxyTunnel = 16,
        ProxyTunnel = 17,
        RDPProxyTunnel = 18,
        SSHNative = 19,
        JumpHost = 20,
        RemoteDesktopManager = 21,

        ExistingSSHSession = ExistingSSH,
        Gateway = ExistingGateway,
    }
}

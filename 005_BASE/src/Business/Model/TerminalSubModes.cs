namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Values of <see cref="Connection.SubMode"/> for a terminal (PuTTY) entry: the protocol, as the external PuTTY
    /// connector passes it on (-ssh, -telnet, -rlogin, -raw).
    /// </summary>
    public static class PuttyConnectionSubMode
    {
        public const int SSH = 0;
        public const int SSHRaw = 1;
        public const int Telnet = 2;
        public const int RLogin = 3;
        public const int Raw = 4;
    }

    /// <summary>Where an SSH terminal entry runs, as kept in <see cref="Connection.SubMode"/>: the embedded terminal, PuTTY or both.</summary>
    public enum SSHSubMode
    {
        Integrated = 0,
        External = 1,
        Both = 2,
    }
}

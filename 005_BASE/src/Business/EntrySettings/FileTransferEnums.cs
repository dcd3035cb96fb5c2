namespace Daldevel.RemoteDesktopManager
{
    /// <summary>External program used to open an FTP entry.</summary>
    public enum FtpApplication
    {
        FileZilla = 0,
        WinSCP = 1,
        WindowsExplorer = 2,
    }

    public enum FtpProxyType
    {
        None = 0,
        HTTPConnect = 1,
        Socks4 = 2,
        Socks4a = 3,
        Socks5 = 4,
    }

    /// <summary>Protocol of a proxy tunnel (also the proxy of SCP entries).</summary>
    public enum ProxyTunnelType
    {
        SOCKS5 = 0,
        SOCKS5UserPassword = 1,
        SOCKS4 = 2,
        SOCKS4A = 3,
        HTTP = 4,
    }
}

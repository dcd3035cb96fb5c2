namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How an SSH/Telnet terminal reaches its host.</summary>
    public enum ProxyMode
    {
        None = 0,
        Custom = 1,
        ProxyServer = 2,
        JumpServer = 3,
    }

    public enum TelnetTerminalProxyType
    {
        None = 0,
        Custom = 1,
        HTTP_CONNECT = 2,
        HttpConnect = 3,
        Socks4 = 4,
        Socks4a = 5,
        Socks5 = 6,
        Telnet = 7,
    }

    /// <summary>Where host names are resolved when going through a proxy.</summary>
    public enum TelnetTerminalDnsLookupType
    {
        Auto = 0,
        No = 1,
        Yes = 2,
    }

    /// <summary>Which credentials a tool or gateway of an entry uses.</summary>
    public enum ToolCredentialSource
    {
        None = 0,
        Connection = 1,
        Custom = 2,
        CredentialEntry = 3,
        PrivateVault = 4,
    }
}

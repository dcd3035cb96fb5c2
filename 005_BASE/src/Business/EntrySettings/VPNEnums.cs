namespace Daldevel.RemoteDesktopManager
{
    /// <summary>When the VPN of an entry is opened.</summary>
    public enum VPNMode
    {
        None = 0,
        Disabled = 1,
        Disable = Disabled,
        Inherited = 2,
        NewSession = 3,
        AskIfPingFail = 4,
        AskCancelAlways = 5,
        AskIfNetworkNotFound = 6,
        AskAlwaysPingSuccess = 7,
        LocalFile = 8,
    }

    /// <summary>When an opened VPN is closed.</summary>
    public enum VPNCloseMode
    {
        Manual = 0,
        WithConnection = 1,
        WithApplication = 2,
    }

    /// <summary>How a macOS VPN service is driven.</summary>
    public enum AppleVPNMethod
    {
        AppleScript = 0,
        Terminal = 1,
    }

    /// <summary>Whether an entry shows in the navigation tree.</summary>
    public enum ConnectionVisibility
    {
        Default = 0,
        Visible = 1,
        Hidden = 2,
    }
}

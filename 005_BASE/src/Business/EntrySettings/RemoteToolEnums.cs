namespace Daldevel.RemoteDesktopManager
{
    public enum WaykDenSource
    {
        RemoteDesktopManager = 0,
        WaykPublicDen = 1,
        SpecificWaykDen = 2,
    }

    public enum WaykAuthType
    {
        Password = 0,
        HashPassword = 1,
        Guest = 2,
    }

    public enum WaykQualityMode
    {
        Default = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public enum TeamViewerConnectionType
    {
        RemoteControl = 0,
        FileTransfer = 1,
        VPN = 2,
        Presentation = 3,
    }

    /// <summary>Where the remote commands (remote tools) of an entry are executed.</summary>
    public enum RemoteCommandMode
    {
        DataSource = 0,
        Local = 1,
        DefaultServer = 2,
        CustomServer = 3,
        Disabled = 4,
        Blocked = 5,
        OFFSET = 6,
        ON = 7,
    }

    /// <summary>Jump host (RDM agent) used to open an entry.</summary>
    public enum JumpType
    {
        Disabled = 0,
        Off = Disabled,
        Inheritance = 1,
        Inherited = Inheritance,
        Device = 2,
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How an entry found by a private-vault search matches the searched text.</summary>
    public enum PrivateSearchStringResultType
    {
        None,
        Exact,
        Similar,
        fullMatch = Exact,
        beginMatch = Similar
    }

    /// <summary>How a host is checked for availability.</summary>
    public enum PingConnectionMethod
    {
        Ping,
        TCP
    }

    /// <summary>What a session recording holds: a screen video or an SSH terminal record.</summary>
    public enum SessionRecordingType
    {
        Video,
        SSH
    }

    /// <summary>Where session recordings are stored.</summary>
    public enum SessionRecordingStorageType
    {
        Default,
        FileSystemCustom
    }

    /// <summary>A check box state that may be left undecided (inherits).</summary>
    public enum ThreeStatesCheck
    {
        Unknown,
        True,
        False
    }
}

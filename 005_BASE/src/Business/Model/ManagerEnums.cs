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

    /// <summary>
    /// The verbosity of the debug log, from nothing to everything: the log records a message when the level set in the
    /// options is at least the message's level (see <see cref="Business.Options.Option.IsDebugLevel"/>).
    /// </summary>
    public enum DebugLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Default = 3,
        APP = 4,
        High = 5,
        Notice = 6,
        Info = 7,
        Http = 8,
        SQLException = 9,
        PwnedPassword = 10,
        AppCredentialPluginF9 = 11,
        Arguments = 12,
        Debug = 13,
        Verbose = 14,
        SQL = 15,
        PROFILER = 16,
        Triple = 17,
        All = 18
    }
}

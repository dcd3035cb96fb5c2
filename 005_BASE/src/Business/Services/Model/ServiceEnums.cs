using System;

namespace Daldevel.RemoteDesktopManager
{
    // Edition a licence (serial) grants.
    public enum ApplicationEdition
    {
        Free = 0,
        Enterprise = 1,
    }

    // What the program does when a newer version is found on start-up (preferences, application start).
    public enum AutoUpdateType
    {
        Notify = 0,
        AlwaysClick = 1,
        AlwaysLatest = 2,
    }

    // Which value of a selected computer becomes the host of an entry (select computer window).
    public enum HostValue
    {
        Computer = 0,
        IP = 1,
        HostIP = 2,
    }

    // Kind of a line of the local log.
    public enum LocalLogType
    {
        Info = 0,
        Error = 1,
        ErrorSilent = 2,
        Debug = 3,

        SilentError = ErrorSilent,
    }

    // Categories of profiler (debug timing) messages; the enabled set is an option, see IProfileService.IsProfilerLevel.
    [Flags]
    public enum ProfilerLevel
    {
        None = 0,
        Minimal = 1,
        Normal = 2,
        Warning = 4,
        Configuration = 8,
        Parameters = 16,
        Affectation = 32,
        Debug = 64,
        API = 128,
        Profiler = 256,
        WaitProfilerAverage = 512,
        Other = 1024,
        Verbose = 2048,
        Triple = 4096,
        All = Minimal | Normal | Warning | Configuration | Parameters | Affectation | Debug | API | Profiler | WaitProfilerAverage | Other | Verbose | Triple,

        ALL = All,
    }

    // Outcome of setting or checking a registration serial.
    public enum RegistrationError
    {
        None = 0,
        ReadOnlySerial = 1,
        DowngradeSerial = 2,
    }

    // ScreenConnect (ConnectWise Control) client flavour the sessions are opened with.
    public enum ScreenConnectVersion
    {
        Default = 0,
    }

    // Where keyboard shortcuts (Alt+Tab...) of an RDP session go.
    public enum KeyboardHook
    {
        OnThisComputer = 0,
        OnTheRemoteComputer = 1,
        InFullScreenMode = 2,
    }

    // RDP client protocol specification as stored in an entry.
    public enum RDPClientSpec
    {
        FullMode = 0,
        ThinClientMode = 1,
        SmallCacheMode = 2,
    }

    // RDP client protocol specification as the RDP client takes it.
    public enum ClientSpec
    {
        FullMode = 0,
        ThinClientMode = 1,
        SmallCacheMode = 2,
    }

    // Session type a batch action switches terminal entries to.
    public enum BatchActionDaldevelTerminalConnectionType
    {
        SshShell = 0,
        Telnet = 1,
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    // How much of an entry the entry editor shows.
    public enum ConnectionEditMode
    {
        Normal = 0,
        Top = 1,
        Full = 2,
    }

    // How a macro/script session tool is run on an opened session.
    public enum ExecuteMacroScriptMode
    {
        Normal = 0,
        MustSucceed = 1,
        NoLoop = 2,
    }

    // How the tree of entries is refreshed.
    public enum RefreshConnectionsMode
    {
        Normal = 0,
    }

    // Where an entry is saved to or deleted from.
    public enum ConnectionDataSourceDestination
    {
        None = 0,
        Default = 1,
        Current = 2,
        Local = 3,
        LocalCurrentDataSource = 4,
        LocalPrivateDataSource = 5,
        LocalFileSystem = 6,
        Offline = 7,
        OfflineCache = 8,
        Personal = 9,
        Private = 10,
        PrivateVault = 11,
        RecentlyUsed = 12,
        All = 13,
    }

    // Which overrides of an entry's settings exist: the installation's (local) ones, the user's ones, or both.
    [Flags]
    public enum ConnectionSettingOverrideMode
    {
        None = 0,
        Local = 1,
        User = 2,
        Both = Local | User,
    }

    // Criteria of a search.
    public enum SearchItemType
    {
        Name = 0,
        ConnectionType = 1,
        CreationDate = 2,
        LastUpdateDate = 3,
        Group = 4,
        FilterSearchHistoric = 5,
    }

    // How web requests go out: the system proxy, none, Internet Explorer's, a manual one, a custom one.
    public enum ProxySettingType
    {
        Default = 0,
        DirectNoProxy = 1,
        IE = 2,
        Manual = 3,
        Custom = 4,
    }
}

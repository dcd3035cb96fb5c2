namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Whether sessions of an entry are recorded.</summary>
    public enum SessionRecordingMode
    {
        Inherit = 0,
        Never = 1,
        Disable = Never,
        AlwaysAsk = 2,
        AlwaysRecord = 3,
        Active = AlwaysRecord,
        ActiveWithShadowingEnabled = 4,
        DataSourceSetting = 5,
        ConnectionSetting = 6,
        NoRecordingForExternal = 7,
        None = 8,
    }

    /// <summary>Which sessions a recording setting applies to, and where recordings go.</summary>
    public enum SessionRecordingTarget
    {
        InheritFromAncestor = 0,
        ConnectionOnly = 1,
        InheritSubconnections = 2,
        DataSourceSetting = 3,
        ConnectionSetting = 4,
        Local = 5,
    }

    /// <summary>Folder where recordings are written.</summary>
    public enum SessionRecordingDirectoryMode
    {
        Inherit = 0,
        InheritFromPreferences = Inherit,
        CustomDirectory = 1,
        CustomLocation = CustomDirectory,
        DataSourceSetting = 2,
        ConnectionSetting = 3,
    }

    /// <summary>Name given to recording files.</summary>
    public enum SessionRecordingFileNameMode
    {
        Inherit = 0,
        TimestampOnly = 1,
        GeneratedFilename = TimestampOnly,
        ConnectionNameAndTimestamp = 2,
        ConnectionLogID = 3,
        CustomName = 4,
        CustomFilename = CustomName,
        DataSourceSetting = 5,
    }
}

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

    /// <summary>What saving a row of a data source did.</summary>
    public enum SaveDataRowResult
    {
        None,
        Inserted,
        Updated,
        Fail,
        DbLocked,
        Error,
        Failed = Fail
    }

    /// <summary>What a line of the connection log records (stored as its number).</summary>
    public enum ConnectionLogMessage
    {
        None = 0,
        New = 1,
        Create = 2,
        EditConnection = 3,
        Delete = 4,
        Copy = 5,
        Export = 6,
        CheckIn = 7,
        CheckOut = 8,
        CommentAdded = 9,
        ConnectionPropertiesViewed = 10,
        EntryAccessed = 11,
        PasswordChanged = 12,
        PasswordHistoryCleared = 13,
        PermissionChanged = 14,
        ShortcutAdded = 15,
        ShortcutDeleted = 16,
        AttachmentAdded = 17,
        AttachmentDeleted = 18,
        AttachmentDocumentUpdated = 19,
        AttachmentEdited = 20,
        DocumentUpdated = 21,
        ExportedDocuments = 22,
        CredentialsSentToPlugin = 23,
        SessionRecordingInterrupted = 24,
        ReportOpen = 25,
        FixIt = 26,
        AddGroup = 27,
        EditGroup = 28,
        DeleteGroup = 29,
        AddLicense = 30,
        EditLicense = 31,
        DeleteLicense = 32,
        AddRepository = 33,
        EditRepository = 34,
        DeleteRepository = 35,
        AddRole = 36,
        EditRole = 37,
        DeleteRole = 38,
        AddUser = 39,
        EditUser = 40,
        DeleteUser = 41,
        ResetCustomUserPassword = 42,
        DatabaseMasterPasswordChanged = 43,
        TemporaryAccessRequestSent = 44,
        TemporaryAccessRequestApproved = 45,
        TemporaryAccessRequestDenied = 46,
        TemporaryAccessRequestCancelled = 47
    }

    /// <summary>Which date of a connection log line a grid shows.</summary>
    public enum ConnectionLogGridDateKind
    {
        None,
        Local,
        Utc,
        Original,
        Both
    }

    /// <summary>The format an entry was exported in (recorded in the connection log).</summary>
    public enum LogConnectionExportedFormat
    {
        Rdm,
        Xml,
        Csv,
        Html
    }

    /// <summary>What was run in a terminal (recorded in the log).</summary>
    public enum TerminalScriptType
    {
        Script,
        Macro
    }
}

/*
 * Declares the option types kept in entry settings, and gives every member a fixed explicit
 * number. Several enums give one number two names, while several others carry Inherited and
 * Inherit as two different numbers. Days is the only bit set; each of the others holds one choice.
 */
using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How a new entry creates its settings objects.</summary>
    public enum ConnectionConstructorType
    {
        /// <summary>The main settings objects are created with the entry.</summary>
        Default = 0,

        /// <summary>Every settings object is created when first used.</summary>
        Lazy = 1,
    }

    public enum WebBrowserApplication
    {
        Internet = 0,
        Chrome = 1,
        Firefox = 2,
        Opera = 3,
    }

    public enum DescriptionMode
    {
        Text = 0,
        Rtf = 1,
        Url = 2,
    }

    /// <summary>The pending change of an entry kept offline, or (for the root entry) the offline mode of the vault.</summary>
    public enum OfflineAction
    {
        None = 0,
        Add = 1,
        /// <summary>
        /// Added and New equal Add (1), Edited and Edit equal Update (2), and Deleted equals Delete
        /// (3); a switch may name only one of each group, and ToString on such a value may return
        /// any of its names.
        /// </summary>
        Added = Add,
        New = Add,
        Update = 2,
        Edited = Update,
        Delete = 3,
        Deleted = Delete,
        Disabled = 4,
        Session = 5,
        Available = 6,
        Edit = Update,
    }

    public enum IntelligentCacheAction
    {
        Cache = 0,
        Insert = 1,
        Remove = 2,
        Delete = 3,
        Ignore = 4,
        Pinned = 5,
    }

    public enum SerializationMode
    {
        Default = 0,
        Database = 1,
        FullSync = 2,
        DisableCredentials = 3,
        DisableSharePoint = 4,
    }

    public enum AlternateHostMode
    {
        None = 0,
        Manual = 1,
        AlwaysAsk = 2,
        Always = 3,
        /// <summary>
        /// Numbers 4 to 6 have no member here; an integer in that range still converts to this type
        /// without error but matches no named mode.
        /// </summary>
        BestRespondingPing = 7,
        BestRespondingTcp = 8,

        // The names the entry settings use for the same modes.
        PromptForActive = AlwaysAsk,
        AutoDetectPing = BestRespondingPing,
        AutoDetectPortScan = BestRespondingTcp,
    }

    public enum DomainOverrideType
    {
        Disabled = 0,
        StaticDomain = 1,
        DNSFQDN = 2,
        DhcpDomainName = 3,
        UserHostnameFQDN = 4,
    }

    public enum ConnectionUserNameFormat
    {
        Parent = 0,
        Disabled = 1,
    }

    public enum ConnectionDisplayMode
    {
        Embedded = 0,
        External = 1,
        FullScreen = 2,
        /// <summary>
        /// Full is another name for FullScreen (2).
        /// </summary>
        Full = FullScreen,
        Window = 3,
        Workarea = 4,
        SpanMonitor = 5,
        MultiPresetTab = 6,
        None = 7,
        Connecting = 8,
        Disconnected = 9,
    }

    public enum DisplayMonitor
    {
        Primary = 0,
        Secondary = 1,
        CurrentConnection = 2,
        SameAsRdm = 3,
        /// <summary>
        /// DisplayN has the value N + 3, from Display1 = 4 to Display6 = 9: Display3 is 6.
        /// </summary>
        Display1 = 4,
        Display2 = 5,
        Display3 = 6,
        Display4 = 7,
        Display5 = 8,
        Display6 = 9,
    }

    public enum ScreenSize
    {
        Default = 0,
        Auto = 1,
        FullScreen = 2,
        /// <summary>
        /// Fullscreen and CUSTOM differ from FullScreen and Custom only in case and share their
        /// numbers (2 and 3), so parsing either spelling gives the same value.
        /// </summary>
        Fullscreen = FullScreen,
        Custom = 3,
        CUSTOM = Custom,
        /// <summary>
        /// The fixed sizes 4 to 15 run in ascending width, then height, so numeric order follows
        /// size order: 1280x800 (8) comes before 1280x1024 (9).
        /// </summary>
        R640x480 = 4,
        R800x600 = 5,
        R1024x768 = 6,
        R1152x864 = 7,
        R1280x800 = 8,
        R1280x1024 = 9,
        R1366x768 = 10,
        R1440x900 = 11,
        R1600x1200 = 12,
        R1680x1050 = 13,
        R1920x1080 = 14,
        R1920x1200 = 15,
    }

    public enum ScreenColor
    {
        /// <summary>
        /// The deepest colour is 0, so a field left at its default means 32 bits.
        /// </summary>
        C32Bits = 0,
        C24Bits = 1,
        C16Bits = 2,
        C15Bits = 3,
        C256 = 4,
    }

    public enum SoundHook
    {
        BringToThisComputer = 0,
        LeaveAtRemoteComputer = 1,
        DoNotPlay = 2,
    }

    public enum AuthentificationLevel
    {
        ConnectDontWarnMe = 0,
        DontConnect = 1,
        WarnMe = 2,
    }

    public enum ReconnectMode
    {
        Default = 0,
        Enabled = 1,
        Disabled = 2,
    }

    public enum ApplicationIntegrationMode
    {
        Default = 0,
        None = 1,
        Integrated = 2,
        Sandboxed = 3,
        DuplicateProcessTree = 4,
        RawRDPApplicationModeEx = 5,
    }

    public enum GroupEntryAction
    {
        /// <summary>
        /// UseGlobal is 0, so a GroupConnection whose DefaultAction is never set holds UseGlobal.
        /// </summary>
        UseGlobal = 0,
        Nothing = 1,
        Edit = 2,
        Connect = 3,
        Download = 4,
    }

    public enum ContactMode
    {
        Detail = 0,
        Linked = 1,
        View = 2,
    }

    public enum VendorMode
    {
        Detail = 0,
        Linked = 1,
    }

    public enum AfterConnectionMacroMode
    {
        TypingMacro = 0,
        Macro = 1,
    }

    public enum InternetProtocol
    {
        Tcp = 0,
        Udp = 1,
    }

    public enum BeforeConnectionPowerOnMode
    {
        None = 0,
        WakeOnLan = 1,
    }

    public enum ConnectionEventType
    {
        NoEvent = 0,
        CommandLine = 1,
        Script = 2,
        Prompt = 3,
        MacroScript = 4,
        Clipboard = 5,
    }

    public enum SecureNoteType
    {
        Standard = 0,
        Text = 1,
        RTF = 2,
        Notepad = 3,
        MarkDown = 4,
    }

    public enum EmailAuthenticationType
    {
        None = 0,
        Password = 1,
        MD5ChallengeResponse = 2,
        NTLM = 3,
        Kerberos = 4,
    }

    public enum Gender
    {
        Unspecified = 0,
        Male = 1,
        Female = 2,
    }

    public enum WifiSecurity
    {
        None = 0,
        WEP = 1,
        WPA = 2,
        WPA2 = 3,
        WPA3 = 4,
        WPAEnterprise = 5,
        WPA2Enterprise = 6,
    }

    public enum DataEntryWalletType
    {
        DriverLicense = 0,
        Membership = 1,
        SocialSecurityInsurance = 2,
    }

    public enum AllowOffline
    {
        /// <summary>
        /// Inherit (0) and InheritedFromGroup (1) are distinct numbers; a field left unset holds
        /// Inherit.
        /// </summary>
        Inherit = 0,
        InheritedFromGroup = 1,
        Allow = 2,
        Disallow = 3,
        Always = 4,
    }

    public enum CheckOutMode
    {
        /// <summary>
        /// As in AllowOffline, Inherit is 0 and is the unset value, and InheritedFromGroup (1) is a
        /// separate member.
        /// </summary>
        Inherit = 0,
        InheritedFromGroup = 1,
        NotSupported = 2,
        Manual = 3,
        ManualWithOverride = 4,
        Automatic = 5,
        Always = 6,
        Required = 7,
        Forbidden = 8,
        Off = 9,
    }

    public enum CheckOutCommentMode
    {
        Inherit = 0,
        InheritedFromGroup = 1,
        NotRequired = 2,
        Required = 3,
        Auto = 4,
    }

    public enum PasswordComplexityUsage
    {
        /// <summary>
        /// Inherited (0) and Inherit (1) are separate values, not aliases, so a test for one never
        /// matches the other; the same holds in PasswordPwnedUsage.
        /// </summary>
        Inherited = 0,
        Inherit = 1,
        Off = 2,
        WarnOnly = 3,
        Required = 4,
        ForceOverride = 5,
        Ask = 6,
        Undefined = 7,
    }

    public enum PasswordPwnedUsage
    {
        Inherited = 0,
        Inherit = 1,
        CheckOnConnection = 2,
    }

    public enum SecurityRoleOverride
    {
        /// <summary>
        /// Here Default takes 0, and Inherited (1) and Inherit (2) are again two distinct members.
        /// </summary>
        Default = 0,
        Inherited = 1,
        Inherit = 2,
        Everyone = 3,
        AdminOnly = 4,
        Custom = 5,
        Role = 6,
        Allow = 7,
        Deny = 8,
        AllowAll = 9,
        DenyAll = 10,
        Enabled = 11,
        Disabled = 12,
        OverrideAsAdministrator = 13,
    }

    public enum SecurityRoleRight
    {
        /// <summary>
        /// Each right has its own number from 0 to 48 and no bit value, so two rights cannot be
        /// combined into one value.
        /// </summary>
        View = 0,
        Add = 1,
        Edit = 2,
        Delete = 3,
        Execute = 4,
        ViewCredentials = 5,
        ViewCredentialsHistory = 6,
        EditConnectionInformation = 7,
        EditPermissions = 8,
        EditPromptCredentials = 9,
        EditSecuritySensitiveField = 10,
        EditHistory = 11,
        EditReport = 12,
        EditUsers = 13,
        CreateConnection = 14,
        DeleteConnection = 15,
        DeleteConnections = 16,
        ApiInject = 17,
        ExportAllEntries = 18,
        ExportCSV = 19,
        ExportEntireRepository = 20,
        RestoreRecycleBin = 21,
        RequiredToAdd = 22,
        RequiredToDelete = 23,
        RequiredToEdit = 24,
        RequiredToEditInformation = 25,
        RequiredToEditSecurity = 26,
        RequiredToExecute = 27,
        RequiredToExecuteInventoryReport = 28,
        RequiredToExecuteTools = 29,
        RequiredToViewConnectionHistory = 30,
        RequiredToViewPassword = 31,
        RequiredToViewPasswordHistory = 32,
        Right_view = 33,
        Right_add = 34,
        Right_edit = 35,
        Right_delete = 36,
        Right_execute = 37,
        Right_viewpassword = 38,
        Right_passwordhistory = 39,
        Right_connectionhistory = 40,
        Right_attachment = 41,
        Right_editattachment = 42,
        Right_handbook = 43,
        Right_edithandbook = 44,
        Right_editInformation = 45,
        Right_editsecurity = 46,
        Right_inventory = 47,
        Right_remoteTools = 48,
    }

    public enum TemporaryAccessMode
    {
        Default = 0,
        Inherited = 1,
        Disabled = 2,
        TemporaryAccess = 3,
    }

    public enum TemporaryAccessAuthorizer
    {
        Default = 0,
        Inherited = 1,
        RootAdmin = 2,
        Custom = 3,
    }

    public enum TimeBasedConnectionUsageDays
    {
        InheritDays = 0,
        Unrestricted = 1,
        Weekdays = 2,
        Weekends = 3,
        Custom = 4,
        /// <summary>
        /// CustomDays is another name for Custom (4).
        /// </summary>
        CustomDays = Custom,
    }

    public enum TimeBasedConnectionUsageHours
    {
        InheritHours = 0,
        Custom = 1,
        /// <summary>
        /// CustomHours is another name for Custom (1).
        /// </summary>
        CustomHours = Custom,
    }

    /// <summary>
    /// Each day is its own bit, so days combine with |: Monday | Wednesday | Friday is 2 + 8 + 32 =
    /// 42, Monday to Friday is 62, Sunday | Saturday is 65, and None (0) selects no day.
    /// </summary>
    [Flags]
    public enum Days
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
    }

    public enum ConnectionStringDataSourceType
    {
        /// <summary>
        /// SqlDataSource is 0, so a new GroupConnection has this data source type until
        /// SetConnectionString changes it.
        /// </summary>
        SqlDataSource = 0,
        SQLServer = 1,
        AzureSQL = 2,
        SqlFileDataSource = 3,
        OracleDataSource = 4,
        AccessDataSource = 5,
        OdbcDataSource = 6,
        OleDB = 7,
        MySQL = 8,
        AzureCosmosDB = 9,
        Custom = 10,
    }

    /// <summary>
    /// The numbers here do not line up with ConnectionStringDataSourceType: MySQL is 6 here and 8
    /// there, and OleDB is 4 here and 7 there, so converting between the two by number gives the
    /// wrong member.
    /// </summary>
    public enum ConnectionStringDataProviderType
    {
        SqlDataProvider = 0,
        SQL = 1,
        OracleDataProvider = 2,
        OleDBDataProvider = 3,
        OleDB = 4,
        OdbcDataProvider = 5,
        MySQL = 6,
        AzureCosmosDB = 7,
    }
}

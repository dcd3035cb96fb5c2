/*
 * Numbers the rights a role can grant over the whole data source, from 0 to 42 without gaps. Many
 * members are aliases sharing a number, so Export, CanExport and AllowExport are one value that
 * compares equal and selects the same permission entry.
 */
namespace Daldevel.RemoteDesktopManager
{
    /// <summary>The data-source-wide rights that security roles grant (several names of one right share its value).</summary>
    public enum SecurityRoleDataSourceRight
    {
        /// <summary>
        /// Enum.ToString and Enum.GetName do not define which alias they return for a shared value,
        /// so the printed name of AddConnection may be any of these three.
        /// </summary>
        AddInRoot = 0,
        CanAddInToDataSourceTree = AddInRoot,
        AddConnection = AddInRoot,

        Export = 1,
        CanExport = Export,
        AllowExport = Export,

        Import = 2,
        CanImport = Import,

        ViewLogs = 3,
        LogView = ViewLogs,

        ViewServerLogs = 4,
        LogServerView = ViewServerLogs,
        CanViewGlobalLog = ViewServerLogs,

        AdministrationLogs = 5,
        LogAdministrationView = AdministrationLogs,

        FallAsClosed = 6,
        LogFlagAsClosed = FallAsClosed,

        /// <summary>
        /// These three have no aliases; each name is its own right.
        /// </summary>
        ViewDeleted = 7,
        ViewRecordings = 8,
        UseSessionRecording = 9,

        CredentialRepository = 10,
        CanViewCredentialRepositories = CredentialRepository,

        CanManageCredentialRepositories = 11,
        CanHaveCredentialRepositoryReference = 12,
        CanViewServerCredentialEntries = 13,
        CanManageServerCredentialEntries = 14,

        /// <summary>
        /// Four names share 15, so a check for ManageSettings and one for DataSourceManagement test
        /// the same right.
        /// </summary>
        DataSourceSettings = 15,
        ManageSettings = DataSourceSettings,
        SaveDataSourceSettings = DataSourceSettings,
        DataSourceManagement = DataSourceSettings,

        Root = 16,
        EditRoot = Root,
        ManageRootProperties = Root,

        SecurityGroup = 17,
        ManageGroups = SecurityGroup,
        ManageSecurityGroups = SecurityGroup,

        Template = 18,
        ManageEntryTemplates = Template,

        DefaultValuesTemplate = 19,

        PasswordTemplate = 20,
        AdministratePasswordTemplate = PasswordTemplate,

        Report = 21,
        ShowReports = Report,

        Repository = 22,
        RepositoryManagement = Repository,

        Role = 23,

        User = 24,
        UserManagement = User,

        License = 25,

        MacroScriptTools = 26,
        MacroScriptManagement = MacroScriptTools,

        MacroScriptToolsEntry = 27,
        MacroScriptUsage = MacroScriptToolsEntry,

        MacroScriptCyclingUsage = 28,

        RemoteTools = 29,
        ExternalToolUsage = RemoteTools,

        ConsoleManagementTools = 30,
        ExternalToolManagement = ConsoleManagementTools,

        WebManagementTools = 31,

        AllowCheckinOverride = 32,
        CheckOutOverride = AllowCheckinOverride,

        /// <summary>
        /// Rights from 33 to 42 have no aliases. A new right needs an unused number, since a reused
        /// one would become an alias of an existing right.
        /// </summary>
        AdvancedOperation = 33,
        ConnectionDataEntry = 34,
        ConnectionManagement = 35,
        ConnectionSensitiveDataEntry = 36,
        ConnectionSensitiveDataView = 37,
        DataSourceDirectAccess = 38,
        DataSourceDirectManagement = 39,
        LogAccess = 40,
        LogManagement = 41,
        ManualConnectionDefinition = 42
    }
}

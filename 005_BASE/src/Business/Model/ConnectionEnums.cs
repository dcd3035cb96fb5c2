namespace Daldevel.RemoteDesktopManager
{
    /// <summary>What an rdm:// link (dashboards, notifications, the web browser extension) asks the program to do.</summary>
    public enum ProtocolHandlerAction
    {
        /// <summary>
        /// The values are implicit: 0, 1, 2 in order. Inserting a member shifts every later value,
        /// and the aliases below follow their targets.
        /// </summary>
        None,
        Open,
        OpenWeb,
        ConnectSession,
        Edit,
        View,
        Select,
        SaveAs,
        CheckIn,
        CheckOut,
        CheckInPAM,
        ApprovePAM,
        ApproveRequest,
        RejectRequest,
        ApproveAccessRequest,
        DenyAccessRequest,
        ShowAccessRequestList,
        RequestQuarantine,
        Reports,
        ImportLicense,
        ViewLicense,
        CloseWarning,
        HideWarningForSession,
        HideWarningForSessionUntilNextStart,
        SetDoNotDisplay,
        DownloadHtmlDashboard,
        RefreshDashboard,

        // Other names the dashboards' links use for the actions above (NavigationInternalManager handles those).
        SwitchVault = Reports,
        /// <summary>
        /// An alias has the same value as its target. A switch therefore cannot list both as cases,
        /// and ToString of that value may give either name. Enum.Parse accepts both.
        /// </summary>
        Requests = ShowAccessRequestList,
        AccountLicenses = ViewLicense,
        AccountRegister = ImportLicense,
        DashboardHideWarning = HideWarningForSession,
        DashboardRemoveWarning = HideWarningForSessionUntilNextStart,
        DashboardReload = RefreshDashboard,
        DashboardSave = SaveAs
    }

    /// <summary>Which entries of the current data source a list holds.</summary>
    public enum ConnectionContent
    {
        /// <summary>
        /// The values are implicit and follow the order of the list, so a new kind belongs at the
        /// end.
        /// </summary>
        Connections,
        Sessions,
        Groups,
        Credentials,
        CredentialsAndCredentialDataEntries,
        DataEntries,
        Documents,
        Contacts,
        Contact,
        Computers,
        ConnectionStrings,
        ApplicationTools,
        SessionTools,
        MacroOrScriptOnly,
        Macros,
        Phonebooks,
        SyncTypes,
        TemplatesLocal,
        TemplatesShared,
        VPNs
    }

    /// <summary>Whether a quick script can run on the selected entries.</summary>
    public enum QuickScriptActionState
    {
        /// <summary>
        /// Enabled is 0, the value a state holds when it is never set.
        /// </summary>
        Enabled,
        Disabled,
        DisabledNotSupport
    }

    /// <summary>What saving an entry did, for the connection log.</summary>
    public enum SaveConnectionLogResult
    {
        /// <summary>
        /// None is 0, the value before any save result is known. Unknown is a separate value.
        /// </summary>
        None,
        Unknown,
        New,
        Edit,
        Password,
        EditPassword,
        Save,
        SaveWithPassword,
        SaveFailed
    }

    /// <summary>How an entry uses another one (see ConnectionManager.FindLinkedConnections).</summary>
    public enum LinkedConnectionInfoOrigin
    {
        /// <summary>
        /// Default is 0, the origin when none is given.
        /// </summary>
        Default,
        Override,
        Personal
    }
}

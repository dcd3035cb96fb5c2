/*
 * Keeps the in-memory connection list for the selected data source and offers filtered views of
 * it, entry counts, and the rules that switch data sources, add connections and gate UI actions.
 * The views read the shared `connections` collection. Most of them filter `connections.List`
 * directly, but `Connections`, `Groups`, `Sessions` and `Phonebooks` first sort it through
 * `Connections`. Assigning `DataSource` shuts down the old source, loads the new one, refreshes
 * the main form and then raises the data-source-changed event. `AddConnection` runs through checks
 * for offline mode, readiness and expiry before it replaces any entry with the same ID and saves
 * the connection and its attachment. `ProcessDataSourceSettings` applies a data source's access,
 * version and serial rules and returns false when the client must not continue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        #region Events

        public static event Action CurrentConnectionChanged;
        
        #endregion
        
        #region Properties

        /// <summary>
        /// Each read scans the whole list and builds a new array, so a caller that uses the result
        /// in a loop should read it once and keep it; the other array properties here work the same
        /// way.
        /// </summary>
        public static Connection[] ApplicationTools
        {
            get { return connections.List.Where(connection => ConnectionDefinitionManager.IsApplicationTool(connection, true)).ToArray(); }
        }

        /// <summary>
        /// The count properties have private setters, so only this class assigns them. A read
        /// returns the value last stored, not a fresh count of the list.
        /// </summary>
        public static int CertificateCount { get; private set; }

        public static Connection[] Computers
        {
            get
            {
                // Skips null entries and shared templates and keeps only entries of type Host.
                return connections.List.Where(connection => connection != null
                                                            && connection.ConnectionType == ConnectionType.Host
                                                            && !connection.SharedTemplate).ToArray();
            }
        }

        public static Connection[] Connections
        {
            get
            {

                // The sort is skipped while the current data source is in a batch, so a read
                // during a batch returns the list in its unsorted order. With no data source at
                // all, the list is still sorted.
                if (DataSource == null || !DataSource.IsInBatch)
                    connections.Sort(false);

                return connections.ToArray();
            }
        }

        /// <summary>
        /// Unlike `Connections`, this property never sorts. It returns the list in its current
        /// order.
        /// </summary>
        public static Connection[] ConnectionsCache
        {
            get
            {
                try
                {
                    return connections.ToArray();
                }
                catch (Exception ex)
                {
                    // After logging, the copy is tried once more. If the second attempt also
                    // throws, the exception reaches the caller.
                    LogManager.LogDebug(ex, false, true);
                    return connections.ToArray();
                }
            }
        }

        public static Connection[] ConnectionStrings
        {
            get
            {
                // Keeps credential entries whose credential type is ConnectionString and leaves
                // out shared templates.
                return connections.List.Where(connection =>
                    connection.ConnectionType == ConnectionType.Credential &&
                    connection.Credentials.CredentialType ==
                    CredentialResolverConnectionType.ConnectionString &&
                    !connection.SharedTemplate).ToArray();
            }
        }

        /// <summary>
        /// Flattens the list by one level. All top-level entries come first, then the children of
        /// each parent in turn. For example, A with children a1 and a2, followed by B, gives A, B,
        /// a1, a2. Children of children are not added, and null top-level entries are copied into
        /// the first part.
        /// </summary>
        public static Connection[] ConnectionWithSubConnections
        {
            get
            {
                List<Connection> connectionWIthSubConnections = new List<Connection>();
                Connection[] allConnections = ConnectionsCache;

                connectionWIthSubConnections.AddRange(allConnections);
                
                foreach (Connection connection in allConnections.Where(connection => connection != null && connection.Children.Length > 0))
                {
                    connectionWIthSubConnections.AddRange(connection.Children);
                }
                
                return connectionWIthSubConnections.ToArray();
            }
        }

        public static int ContactCount { get; private set; }

        public static Connection[] Contacts
        {
            get { return connections.List.Where(connection => ConnectionDefinitionManager.IsContactType(connection, true)).ToArray(); }
        }

        public static int CredentialCount { get; private set; }
        
        public static Connection[] Credentials 
        {
            get
            {
                return connections.List.Where(connection => ConnectionDefinitionManager.IsCredentialType(connection, true)).ToArray();
            }
        }

        /// <summary>
        /// Builds on the flattened list, so credentials held as children are included, which
        /// `Credentials` does not do. A DataEntry counts only when its data entry has the
        /// Credential type.
        /// </summary>
        public static Connection[] CredentialsAndCredentialDataEntries
        {
            get
            {
                List<Connection> credentialList = new List<Connection>();

                foreach (Connection c in ConnectionWithSubConnections)
                {
                    if (c.SharedTemplate)
                        continue;

                    //Connection has generic credential
                    if (c.ConnectionType == ConnectionType.Credential) 
                    {
                        credentialList.Add(c);
                    }
                    //Connection has special Credential from DataEntry
                    else if (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.Credential))
                    {
                        credentialList.Add(c);
                    }
                }
                
                return credentialList.ToArray();
            }
        }

        public static Connection[] DataEntries
        {
            get { return connections.List.Where(connection => ConnectionDefinitionManager.IsDataEntryType(connection, true)).ToArray(); }
        }

        public static int DataEntryCount { get; private set; }

        /// <summary>
        /// Returns null whenever DataSourceManager has no data sources, even if one was selected
        /// before. Otherwise the first registered data source is chosen lazily on the first read.
        /// </summary>
        public static BaseConnectionDataSource DataSource
        {
            get
            {
                if (DataSourceManager.DataSources.Length == 0)
                    return null;

                if (currentDataSource == null)
                    currentDataSource = DataSourceManager.DataSources[0];

                return currentDataSource;
            }
            set
            {
                // The refresh timer is turned off before the early return, so assigning null or
                // the current source still stops it. Nothing in this setter turns it back on.
                refreshTimer.Enabled = false;

                if (value == null || value == currentDataSource)
                    return;

                try
                {
                    // With no main form, the value is only stored. The return still passes through
                    // the outer finally, so the changed event fires in this path as well.
                    if (UIService.FrmMain == null)
                    {
                        currentDataSource = value;
                        return;
                    }

                    // The old source is told it is being unselected and its connection cache is
                    // cleared before it is replaced. The new source loads its engine data before
                    // AfterSelect runs.
                    if (currentDataSource != null)
                    {
                        currentDataSource.BeforeUnselect();
                        currentDataSource.ResetConnectionCache();
                    }

                    currentDataSource = value;

                    if (currentDataSource != null)
                    {
                        currentDataSource.LoadEngineData();
                        currentDataSource.AfterSelect(); 
                    }

                    // Saving states is turned off during the refresh and turned back on in the
                    // finally block, even when a refresh step throws.
                    OptionManager.OptionExtension.DisableSaveStates();
                    try
                    {
                        currentDataSource.UserCancelled = false;
                        currentDataSource.RestUserCache();
                        RepositoryManager.ResetCache();
                        UIService.FrmMain.RefreshSelectedDataSource();

                        // The connection list is reloaded here only outside Full view mode. The
                        // view itself is redrawn only after all UI phases are initialized.
                        if (UIService.ViewMode != ViewMode.Full)
                        {
                            RefreshConnections();
                        }

                        if (UIService.AllPhasesInitialized)
                        {
                            ((IConnectionSource)UIService.FrmMain).RefreshView(true);
                        }
                    }
                    finally
                    {
                        OptionManager.OptionExtension.EnableSaveStates();
                    }
                }
                finally
                {
                    // Raised for every change that gets past the early return, including when a
                    // step above throws.
                    DataSourceManager.InvokeDataSourceChanged(currentDataSource, EventArgs.Empty);
                }
            }
        }

        public static string DataSourceID
        {
            // Gives null when there is no data source, otherwise the ID as a string.
            get { return DataSource == null ? null : DataSource.ID.ToString(); }
        }

        public static BaseConnectionDataSource[] DataSources
        {
            // Reads the data sources from the saved options. The `DataSource` getter picks its
            // default from DataSourceManager.DataSources instead.
            get { return OptionManager.Options.DataSources; }
        }

        public static DataSourceSettings DataSourceSettings
        {
            // Falls back to `emptyDataSourceSettings` when no settings have been stored.
            get { return dataSourceSettings != null ? dataSourceSettings : emptyDataSourceSettings; }
            private set
            {
                // The security settings are applied again right after each assignment, so storing
                // new settings updates them immediately.
                dataSourceSettings = value;
                SecurityManager.ApplyDataSourceSettings();
            }
        }

        public static Comparison<Connection> DefaultSort { get; set; }

        public static int DocumentCount { get; private set; }

        public static Connection[] Documents
        {
            get { return connections.List.Where(connection => ConnectionDefinitionManager.IsDocumentType(connection, true)).ToArray(); }
        }

        public static int EntryCount
        {
            // Adds up seven counts. Group, VPN, certificate, synchronizer and item counts are left
            // out. For example, 10 sessions, 2 data entries and 3 credentials with every other
            // count at zero give 15.
            get { return SessionCount + DataEntryCount + CredentialCount + SubConnectionCount + DocumentCount + ContactCount + SessionScriptToolCount; }
        }

        /// <summary>
        /// Gathers the sessions that other connections use as an existing-session VPN. Shared
        /// templates, VPN entries, entries with VPN disabled and entries with no session ID are
        /// skipped.
        /// </summary>
        public static Connection[] ExistingSessionAsVPNs
        {
            get
            {
                var list = new List<Connection>();

                foreach (Connection connection in connections.List)
                {
                    if (connection.SharedTemplate)
                        continue;

                    if (connection.ConnectionType == ConnectionType.VPN)
                        continue;

                    if (connection.VPN.Mode == VPNMode.Disabled)
                        continue;

                    if (string.IsNullOrEmpty(connection.VPN.ExistingSessionID))
                        continue;

                    // IDs that no longer resolve are dropped. IndexOf removes duplicates, so two
                    // connections that point to the same session add it once, in the order it was
                    // first met.
                    var source = FindConnection(connection.VPN.ExistingSessionID);
                    if (source != null && list.IndexOf(source) < 0)
                    {
                        list.Add(source);
                    }
                }

                return list.ToArray();
            }
        }

        public static int GroupCount { get; private set; }

        public static Connection[] Groups
        {
            // Goes through `Connections`, so the result follows the sorted order, and the read
            // also sorts the list when no batch is in progress.
            get { return Connections.Where(connection => ConnectionDefinitionManager.IsGroupType(connection, true)).ToArray(); }
        }

        public static Dictionary<string, Connection> GroupsCached
        {
            get { return connections.GroupsCached; }
        }

        public static bool IsInLogOffState { get; private set; }

        public static bool IsReady { get; set; }

        public static bool IsReadyOrOffline
        {
            get
            {
                // Registration has to be ready first. After that, either a loaded state or offline
                // mode is enough.
                if (!RegistrationManager.IsReady)
                    return false;

                return IsReady || OfflineManager.IsOffline;
            }
        }

        public static int ItemCount { get; private set; }

        public static Connection[] MacroOrScriptOnly
        {
            get
            {
                // Shared templates are removed before the check is handed to SessionToolManager.
                // `Macros` below does the same.
                return connections.List.Where(connection => !connection.SharedTemplate).Where(SessionToolManager.IsMacroOrScriptOnly).ToArray();
            }
        }

        public static Connection[] Macros
        {
            get
            {
                return connections.List.Where(connection => !connection.SharedTemplate).Where(SessionToolManager.IsMacro).ToArray();
            }
        }

        public static Connection[] Phonebooks
        {
            get
            {
                List<Connection> list = new List<Connection>();
                foreach (Connection phonebook in Connections)
                {
                    if (!phonebook.SharedTemplate && phonebook.ConnectionType == ConnectionType.Document && phonebook.Document.DocumentType == DocumentConnectionType.Phonebook)
                        list.Add(phonebook);
                }

                return list.ToArray();
            }
        }

        public static Connection[] QuickScriptSupportedOnly
        {
            get
            {
                // Unlike most views here, this one does not leave out shared templates.
                return connections.List.Where(SessionToolTypeManager.IsQuickScriptSupported).ToArray();
            }
        }

        public static int SessionCount { get; private set; }

        public static Connection[] Sessions
        {
            // Uses the sorted `Connections`, as `Groups` does.
            get { return Connections.Where(connection => ConnectionDefinitionManager.IsSessionType(connection, true)).ToArray(); }
        }

        public static int SessionScriptToolCount { get; private set; }

        public static Connection[] SessionTools
        {
            get
            {
                try
                {
                    // On an exception this view logs and returns an empty array, rather than
                    // trying again as `ConnectionsCache` does.
                    return connections.List.Where(connection => connection != null && connection.ConnectionType == ConnectionType.SessionTool && !connection.SharedTemplate).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex, false, true);
                    return new Connection[0];
                }
            }
        }

        public static int SubConnectionCount { get; private set; }

        public static int SynchronizerCount { get; private set; }

        public static Dictionary<string, WeakReference> VirtualGroupsDictionary
        {
            get { return virtualGroupsDictionary; }
        }

        public static int VPNCount { get; private set; }

        public static Connection[] VPNs
        {
            get { return connections.List.Where(connection => ConnectionDefinitionManager.IsVPNType(connection, true)).ToArray(); }
        }

        #endregion

        #region PublicMethod

        public static void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate)
        {
            // While a private vault is current, every entry that is not a shared template goes to
            // the private data source, whatever source the caller passed.
            if (PrivateConnectionManager.IsCurrent && !isSharedTemplate)
                dataSource = PrivateConnectionManager.PrivateDataSource;

            // Offline, an entry is added only when offline editing is allowed. Either way the
            // method returns here, so with editing disallowed the call does nothing.
            if (OfflineManager.IsOffline)
            {
                if (OfflineManager.AllowOfflineEdit)
                {
                    connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
                    connection.CreationDateTime = DateTime.UtcNow;
                    // Marked as Added so offline sync can tell the entry is new. A private entry
                    // is saved directly, while any other entry is queued with OfflineManager and
                    // added to the in-memory list.
                    connection.OfflineAction = OfflineAction.Added;

                    //save private connection in offline mode
                    if (PrivateConnectionManager.IsCurrent && !isSharedTemplate)
                        DoSaveConnection(connection, null, dataSource);
                    else
                    {
                        OfflineManager.SyncWithOffline(connection, dataSource);
                        connections.Add(connection);
                    }

                    ((IConnectionSource)UIService.FrmMain).RefreshView(false);
                }

                return;
            }

            if (!IsReady)
                return;

            if (OfflineManager.IsOffline)
                return;

            // An expired subscription stops the add after showing a message, and nothing is saved.
            if (DataSource.IsExpired)
            {
                UIService.ShowExpiredSubscriptionMessage();
                return;
            }

            // An entry with the same ID is removed from the list and disposed before the new one
            // takes its place, so the list never holds two entries with one ID after this step.
            Connection existingConnection = FindConnection(connection.ID);
            if (existingConnection != null)
            {
                connections.Remove(existingConnection);
                existingConnection.Dispose();
            }
        
            connection.SharedTemplate = isSharedTemplate;
            connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
            connection.CreationDateTime = DateTime.UtcNow;

            // Shared templates are merged offline but kept out of the list. In a private vault the
            // entry is neither added nor merged here and is only saved below.
            if (!PrivateConnectionManager.IsCurrent)
            {
                if (!isSharedTemplate)
                {
                    connections.Add(connection);
                }
                OfflineManager.Merge(connection);
            }
        
            // The connection is saved before its private attachment, which is saved with the same
            // data source.
            DoSaveConnection(connection, null, dataSource);
        
            DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, dataSource);
        }

        public static bool AreEquals(Connection c1, Connection c2)
        {
            // Gives false when either side is null, even if both are null.
            if (c1 == null || c2 == null)
                return false;

            if (c1 == c2)
                return true;

            if (c1.DataSourceID != c2.DataSourceID || c1.ID != c2.ID)
                return false;

            // When data source and ID match and each side is in exactly one group, they are equal.
            // Otherwise the main groups decide, so the same ID shown under groups "A" and "B"
            // gives false.
            if (c1.Groups.Length == 1 && c2.Groups.Length == 1)
                return true;

            return c1.GroupMain == c2.GroupMain;
        }

        public static bool CanCloseConnection(Connection connection)
        {
            // A null connection turns into a null array, which gives false.
            return CanCloseConnection((connection == null) ? null : new[] { connection });
        }

        public static bool CanCloseConnection(Connection[] currentConnections)
        {
            if (currentConnections == null || currentConnections.Length < 1)
                return false;

            // Only the first element is checked. A VPN can be closed even when it is not recorded
            // as opened.
            return (OpenedConnectionManager.IsOpened(currentConnections[0]) ||
                   (currentConnections[0].ConnectionType == ConnectionType.VPN));
        }

        //Added to be able to close multiple connection in a single action
        //check if at least one of the connections are opened
        public static bool CanCloseConnections(Connection[] currentConnections)
        {
            // Unlike `CanCloseConnection`, this checks every element and has no exception for VPN
            // entries.
            if (currentConnections == null || currentConnections.Length < 1)
                return false;

            foreach (Connection connection in currentConnections)
            {
                if (OpenedConnectionManager.IsOpened(connection))
                    return true;
            }
            
            return false;
        }

        public static bool CanEditOnOpen(Connection connection)
        {
            if (connection == null)
                return false;

            // A null connection gives false, and any other is decided by SecurityManager's edit
            // permission.
            return SecurityManager.EnableEdit(connection);
        }

        public static QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections)
        {
            // Returns DisabledNotSupport when any selected entry is RDPConfigured, and Disabled
            // for null or empty input and for every other selection.
            if (currentConnections.IsNullOrEmpty())
                return QuickScriptActionState.Disabled;

            if (currentConnections.Any(c => c.ConnectionType == ConnectionType.RDPConfigured))
                return QuickScriptActionState.DisabledNotSupport;

            return QuickScriptActionState.Disabled;
        }

        public static bool CanExecuteScript(Connection[] currentConnections)
        {
            // True when at least one selected entry is an opened RDPConfigured session.
            return (currentConnections != null) && (currentConnections.Length >= 1) &&
                   (currentConnections.Any(c =>
                       (c.ConnectionType == ConnectionType.RDPConfigured) &&
                       OpenedConnectionManager.IsOpened(c)));
        }

        public static bool CanExecuteTerminalScript(Connection[] currentConnections)
        {
            // Counts Putty only with the External or Both SSH sub-mode, while SSHShell and Serial
            // always count. Whether the session is open is not checked.
            return (currentConnections != null) && (currentConnections.Length >= 1) &&
                   (currentConnections.Any(c =>
                       ((c.ConnectionType == ConnectionType.Putty && (c.SubMode == (int)SSHSubMode.External || c.SubMode == (int)SSHSubMode.Both))
                        || (c.ConnectionType == ConnectionType.SSHShell)
                        || (c.ConnectionType == ConnectionType.Serial))));
        }

        public static bool CanFocusConnection(Connection currentConnection)
        {
            if (currentConnection == null)
                return false;

            return CanFocusConnection(new[] { currentConnection });
        }

        public static bool CanFocusConnection(Connection[] currentConnections)
        {
            // Needs exactly one selected entry, which must be opened and must not be a Tool.
            if (currentConnections == null || currentConnections.Length != 1)
                return false;

            return (OpenedConnectionManager.IsOpened(currentConnections[0]) &&
                    !(currentConnections[0].ConnectionType == ConnectionType.Tool));
        }

        public static bool CanLogOffConnections(Connection[] currentConnections)
        {
            if (currentConnections.IsNullOrEmpty())
                return false;

            // At least one entry must support log-off for its type and sub-type and must also be
            // able to log off at that moment.
            return currentConnections.Any(connection => ConnectionTypeManager.SupportLogOff(connection.ConnectionType, connection.ConnectionSubType) && ConnectionTypeManager.CanLogOff(connection));
        }

        #endregion

        #region Private

        /// <summary>
        /// Returning false tells the caller to refuse the data source. The checks run in order:
        /// client access, version limits (skipped under PowerShell), policies and the system
        /// message, and last the serial.
        /// </summary>
        private static bool ProcessDataSourceSettings(BaseConnectionDataSource dataSource)
        {
            if (DataSourceSettings == null)
                return true;

            if (ApplicationManager.IsRemoteDesktopManager)
            {
                if (!DataSourceSettings.AllowAccessLinuxRDM)
                {
                    UIService.ShowWarningMessage(MsgResources.ConnectionRefusedTheDataSourceRefusesConnectionsFromTheLinuxRDMClient);
                    return false;
                }
            }

            if (!PowerShellManager.IsPowerShell)
            {
                if (DataSourceSettings.CheckMinimalVersionLinux &&
                    !ValidateMinimalVersion(DataSourceSettings.RDMMinimalVersionLinux, DataSourceSettings.RDMInstallerPathLinux))
                    return false;

                if (DataSourceSettings.CheckMaximalVersionLinux &&
                !ValidateMaximalVersion(DataSourceSettings.RDMMaximalVersionLinux, DataSourceSettings.RDMInstallerPathLinux))
                    return false;
            }

            DataSourceManager.ProcesDataSourceSettingsPolicies();
            DataSourceManager.ProcessDataSourceSystemMessage(DataSourceSettings, dataSource);

            // A trial client first tries the data source serial without forcing it. A
            // ReadOnlySerial result forces it, a DowngradeSerial result forces the old serial
            // back, and any other result stays as SetSerial left it.
            if (!string.IsNullOrEmpty(DataSourceSettings.Serial))
            {
                if (RegistrationManager.IsTrial)
                {
                    var oldSerial = RegistrationManager.Serial;
                    var result = RegistrationManager.SetSerial(DataSourceSettings.Serial, false);

                    switch (result)
                    {
                        case RegistrationError.ReadOnlySerial:
                            RegistrationManager.SetSerial(DataSourceSettings.Serial, true);
                            break;

                        case RegistrationError.DowngradeSerial:
                            RegistrationManager.SetSerial(oldSerial, true);
                            break;
                    }
                }
                else
                {
                    // A registered client takes the data source serial only when that serial has
                    // an expiration date and the current serial has none or expires earlier.
                    DateTime? currentExpirationDate = RegistrationManager.GetExpirationDateFromSerial(RegistrationManager.Serial, true);
                    DateTime? dsExpirationDate = RegistrationManager.GetExpirationDateFromSerial(DataSourceSettings.Serial);

                    if (dsExpirationDate.HasValue)
                    {
                        if (!currentExpirationDate.HasValue || currentExpirationDate.Value < dsExpirationDate.Value)
                        {
                            RegistrationManager.SetSerial(DataSourceSettings.Serial, true);
                        }
                    }
                }
            }

            return true;
        }

        private static bool ValidateMaximalVersion(string versionNumber, string installerPath)
        {
            // A version string that VersionUtils rejects turns the check off, and the method
            // passes.
            if (!VersionUtils.IsValid(versionNumber))
                return true;

            //Verify if the current version of RDM is higher than the maximum of the DataSource
            if (!string.IsNullOrEmpty(versionNumber) && new Version(SystemService.AssemblyVersion) > new Version(versionNumber))
            {
                // The data source's own message is shown if it has one, otherwise the default
                // message with the version and data source name.
                if (string.IsNullOrEmpty(dataSourceSettings.MaximalLinuxVersionMessage))
                {
                    UIService.ShowWarningMessage(
                        string.Format(MsgResources.DataSourceMaximalVersionCheckFailed, versionNumber, DataSource.Name));
                }
                else
                {
                    UIService.ShowWarningMessage(dataSourceSettings.MaximalLinuxVersionMessage);
                }

                // The installer is started when a path is given. Any failure to start it,
                // including the user cancelling, is ignored.
                if (!string.IsNullOrEmpty(installerPath))
                {
                    try
                    {
                        Process.Start(installerPath);
                    }
                    catch
                    {
                        //User can just cancel
                    }
                }

                // After the warning, administrators may continue and everyone else is blocked.
                if (!SecurityManager.IsAdministrator)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors ValidateMaximalVersion, but blocks when the client version is below the minimum.
        /// For example, a client at 3.2 fails a minimum of 3.4.
        /// </summary>
        private static bool ValidateMinimalVersion(string versionNumber, string installerPath)
        {
            if (!VersionUtils.IsValid(versionNumber))
                return true;

            if (!string.IsNullOrEmpty(versionNumber) && new Version(SystemService.AssemblyVersion) < new Version(versionNumber))
            {
                if (string.IsNullOrEmpty(dataSourceSettings.MinimalLinuxVersionMessage))
                {
                    UIService.ShowWarningMessage(
                        string.Format(MsgResources.DataSourceVersionCheckFailled, versionNumber, DataSource.Name));
                }
                else
                {
                    UIService.ShowWarningMessage(dataSourceSettings.MinimalLinuxVersionMessage);
                }

                if (!string.IsNullOrEmpty(installerPath))
                {
                    try
                    {
                        Process.Start(installerPath);
                    }
                    catch
                    {
                        //User can just cancel
                    }
                }

                if (!SecurityManager.IsAdministrator)
                    return false;
            }

            return true;
        }
        
        #endregion
    }
}

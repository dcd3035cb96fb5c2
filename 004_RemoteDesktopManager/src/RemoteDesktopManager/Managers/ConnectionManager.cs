/*
 * Opens, prepares, reloads, saves, counts and sorts the program's entries, linking the connection
 * business objects to the Windows Forms interface. OpenConnection is the main path: it adjusts a
 * cloned entry, runs status, session-recording, VPN, credential and event checks in a fixed order,
 * and then hands the entry to a connector and registers the resulting session. OpenConnections
 * drives it for batches, and both depend on Prepare to build a copy with inherited VPN, overrides,
 * credentials, port, alternate host and variables applied. The refresh, save and count methods
 * share static state with the rest of the partial class: the loaded connections list, DataSource,
 * the counters and the data source IDs. SortConnections recomputes those counters after each sort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Daldevel.Analytics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All the business which happen between Business.Connection and Windows Forms should be the responsability of this manager.
    /// </summary>
    public static partial class ConnectionManager
    {
        #region Public Methods

        /// <summary>
        /// Returns null whenever a step declines: null arguments, a refused mode, a status or
        /// session-recording refusal, no connector, an entry already open, a failed Prepare, a
        /// cancelled event, or the user declining to continue without a VPN. It also returns null
        /// for folders, files, filtered views, shortcuts and script tools that ActionService runs
        /// itself. A null result therefore does not always mean nothing happened.
        /// </summary>
        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, IForm undockedWindow = null)
        {
            if (connection == null || parameter == null)
            {
                return null;
            }

            // The rest of the method works on the object Clone returns, so later assignments such
            // as Recording.Mode, Host or HostPort are made on that object and not on the argument.
            connection = connection.Clone(true, true);

            var mode = parameter.Mode;
            // ApplyOpenConnectionMode takes the mode by ref and may change it. The adjusted value
            // is written back into parameter, so every later check and the connector see the
            // adjusted mode. Because the caller's parameter is changed here, OpenConnections gives
            // each call its own Clone.
            if (!ApplyOpenConnectionMode(connection, ref mode))
            {
                return null;
            }

            parameter.Mode = mode;
            // The status and session-recording checks are skipped while the data source is still
            // loading. The opened-session log entry further down is skipped in the same case.
            if (!parameter.IsBeforeDataSourceLoad)
            {
                // The status check is skipped only for a document-type entry opened with
                // OpenDocument. Any other type, or a document opened in any other mode, must pass
                // ProcessStatus, and a false result stops the open.
                if (!ConnectionDefinitionManager.IsDocumentType(connection, true) || parameter.Mode != OpenConnectionMode.OpenDocument)
                {
                    if (!ConnectionStatusUIManager.ProcessStatus(connection, true))
                    {
                        return null;
                    }
                }

                if (ConnectionTypeManager.SupportSessionRecording(connection.ConnectionType, connection.ConnectionSubType))
                {
                    // The resolved recording mode decides two refusals. If this application cannot
                    // record and the mode is Active or ActiveWithShadowingEnabled, the session
                    // cannot be opened here at all. If the session would run outside the main
                    // window, the same two modes are refused as well.
                    var mode2 = SessionRecordingManager.ResolveSessionRecordingMode(connection);

                    if (!SessionRecordingManager.SupportSessionRecording)
                    {
                        if (mode2 == SessionRecordingMode.Active || mode2 == SessionRecordingMode.ActiveWithShadowingEnabled)
                        {
                            UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedFromThisApplication);
                            return null;
                        }
                    }

                    // An entry counts as external when OpenEmbedded is false or the mode is
                    // AlwaysExternal. For example, with OpenEmbedded false and a non-active
                    // recording mode, the open continues and recording is set to
                    // NoRecordingForExternal.
                    if (!connection.OpenEmbedded || parameter.Mode == OpenConnectionMode.AlwaysExternal)
                    {
                        if (mode2 == SessionRecordingMode.Active || mode2 == SessionRecordingMode.ActiveWithShadowingEnabled)
                        {
                            UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedExternally);
                            return null;
                        }

                        connection.Recording.Mode = SessionRecordingMode.NoRecordingForExternal;
                    }
                }
            }

            // When the option is set, the main form's filter is cleared and reapplied so the entry
            // being opened is shown. When AutoFocusTabOnItemSelect is also set, that entry is
            // selected.
            if (OptionManager.Options.ClearFilterOnOpenConnection && UIService.FrmMain != null)
            {
                UIService.FrmMain.Filter = string.Empty;
                UIService.FrmMain.ApplyFilter();

                if (OptionManager.Options.AutoFocusTabOnItemSelect)
                    ((IConnectionSource)(UIService.FrmMain)).SelectConnections(new Connection[] { connection }, false);
            }

            FilterManager.AddFilter(FilterManager.Filter);

            // These four types are not sessions. ActionService executes them with the current
            // mode, and the method returns null even when the action ran.
            if (connection.ConnectionType == ConnectionType.Folder || connection.ConnectionType == ConnectionType.File || connection.ConnectionType == ConnectionType.FilteredView || connection.ConnectionType == ConnectionType.Shortcut)
            {
                ActionService.ExecuteEntry(connection, parameter.Mode);
                return null;
            }

            if (connection.ConnectionType == ConnectionType.SessionScriptTool)
            {
                // A script tool with a parent, or one marked as a jump, runs as a macro script
                // once (NoLoop). Any other script tool continues down the normal connector path.
                if (connection.Parent != null || connection.JumpCommand.IsJump)
                {
                    ActionService.ExecuteMacroScript(connection.Parent, connection, ExecuteMacroScriptMode.NoLoop);
                    return null;
                }
            }

            // TransformConnection may return a different object, so the variable is reassigned and
            // all later steps use the returned entry.
            connection = TransformConnection(connection);

            var connector = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
            if (connector == null)
            {
                return null;
            }

            if (!CheckAlreadyOpened(connection))
            {
                return null;
            }

            // The arguments are applyCredentials true, applyAlternate true only when
            // AlternalteHostVPNBefore is false, applyVPN true, copy false and
            // applyOverrideCredentials false in prompt modes. When AlternalteHostVPNBefore is
            // true, the alternate host is applied after the VPN opens instead. A null result means
            // the alternate host could not be prepared.
            connection = Prepare(connection, true, !connection.AlternalteHostVPNBefore, true, false, !IsPromptMode(parameter.Mode));
            if (connection == null)
            {
                return null;
            }

            // When this returns true, the entry is opened through a jump. The out result is what
            // the method returns, no comment prompt or VPN step runs, and the connector's Connect
            // is not called.
            var isJump = PrepareJumpConnection(connection, parameter, out var result);

            // The connector is created before the jump check. It may be null for a jump, and that
            // is accepted as long as isJump is true.
            var execute = connector.CreateConnector(connection, parameter.Mode);

            // This should never happen
            if (execute == null && !isJump)
            {
                return null;
            }

            // Event handlers can cancel the open at this point, before any comment prompt or VPN
            // is opened.
            if (!EventManager.ExecuteOnConnectionInit(connection))
            {
                return null;
            }

            OpenSessionComment commentResult = null;
            if (!isJump)
            {
                // The prompt's Comment and TicketNumber are later copied into the log entry. The
                // ticket number is also passed to the ConnectionWatcher.
                commentResult = GetMessageOpenSession(connection);
            }

            VpnResult vpnResult = null;

            //Get VPN Connection
            if (parameter.Mode != OpenConnectionMode.PrepareConnectionInfoOnly && !isJump && CheckOpenVPN(connection, ref vpnResult))
            {
                LogManager.LogDebug("OpenConnection: Opening VPN");
                vpnResult = VPNManager.OpenVPN(connection, parameter);
                LogManager.LogDebug("OpenConnection: Opened VPN");

                if (vpnResult != null)
                {
                    // Forcing localhost applies when the VPN result says True, or says Inherited
                    // while the ForceLocalhostWithDynamicPort option is True. HostPort is read
                    // before Host is set and written back afterwards, so the session keeps the
                    // same port number on localhost.
                    if (vpnResult.ForceLocalhost == DefaultBoolean.True || (vpnResult.ForceLocalhost == DefaultBoolean.Inherited && OptionManager.Options.ForceLocalhostWithDynamicPort == DefaultBoolean.True))
                    {
                        // Resolve dynamic port will no work anymore since it is now pointing to localhost
                        int port = connection.HostPort;
                        connection.Host = "localhost";
                        connection.HostPort = port;
                    }
                }

                // The dynamic port variable is resolved only after the VPN step, so it sees the
                // host as possibly rewritten above. The returned object replaces the entry.
                connection = VariableManager.ResolveDynamicPortVariable(connection);

                // This is the deferred alternate-host step for entries with
                // AlternalteHostVPNBefore set, since Prepare skipped it for them. A failure here
                // stops the open.
                if (connection.AlternalteHostVPNBefore)
                {
                    if (!PrepareAlternateHost(connection))
                    {
                        return null;
                    }
                }

                // A missing or unopened VPN result does not stop the open by itself; the user is
                // asked whether to continue. GlobalProtect, Pritunl and PanGPA get the
                // communication-session wording instead of the VPN wording.
                if (vpnResult == null || !vpnResult.Opened)
                {
                    LogManager.LogDebug("OpenConnection: VPN Result is Null or not opened");
                    var msg = MsgResources.UnableToOpenVPNContinue;

                    if (connection.VPN.Application == VPNApplication.GlobalProtect || connection.VPN.Application == VPNApplication.Pritunl)
                        msg = MsgResources.UnableToOpenCommunicationSessionContinue;

                    if (connection.VPN.Application == VPNApplication.GlobalProtect || connection.VPN.Application == VPNApplication.PanGPA)
                        msg = MsgResources.UnableToOpenCommunicationSessionContinue;

                    if (UIService.ShowYesNoQuestionMessage(msg) == DialogResult.No)
                    {
                        return null;
                    }
                }
            }

            // Passwords are resolved and the gateway prepared after the VPN and alternate-host
            // steps, so both work on the final host settings.
            ActionService.ResolvePasswords(connection);
            
            PrepareGateway(connection);
            
            // This is the last point at which event handlers can cancel. It runs after any VPN has
            // already been opened.
            if (!EventManager.ExecuteOnBeforeConnect(connection))
            {
                return null;
            }

            if (!isJump)
            {
                // The connector gets a chance to apply the mode to the entry itself before Connect
                // uses the same mode and the optional undocked window.
                execute.ApplyOpenConnectionMode(connection, parameter.Mode);
                result = execute.Connect(connection, parameter.Mode, undockedWindow);
                if (result != null)
                {
                    // The log text is the default open-session message, with the quick-connect
                    // suffix appended for quick-connect entries.
                    var text = BusinessResources.ConnectionDefaultMessage_OpenSession;

                    if (connection.IsQuickConnect)
                        text += BusinessResources.ConnectionDefaultMessage_OpenSessionQuickConnect;

                    var logInfo = new LogConnectionOpenedInfo(connection, DataSourceManager.DataSourceID, connection.RepositoryID, text, ConnectionTypeManager.GetHostUserName(connection), result.ID);

                    if (commentResult != null)
                    {
                        logInfo.Prompt = commentResult.Comment;
                        logInfo.TicketNumber = commentResult.TicketNumber;
                    }

                    logInfo.OpenConnectionMode = parameter.Mode;

                    // SupportClose records whether a close can later be logged for this session,
                    // meaning SupportLogClose reports a mode other than None.
                    logInfo.SupportClose = SupportLogClose(connection, result) != global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.None;

                    // IsEmbedded is true when the entry opens embedded and the mode is not
                    // AlwaysExternal, or whenever the mode is AlwaysEmbedded.
                    if ((connection.OpenEmbedded && parameter.Mode != OpenConnectionMode.AlwaysExternal) || parameter.Mode == OpenConnectionMode.AlwaysEmbedded)
                    {
                        logInfo.IsEmbedded = true;
                    }

                    if (connection.GoOfflineOnConnect)
                    {
                        LogManager.LogDebug("OpenConnection: Going Offline");
                        OfflineManager.GoOffline(DataSource);
                    }

                    if (!parameter.IsBeforeDataSourceLoad)
                        LogManager.LogConnectionOpened(logInfo);

                    // Only results that have a process, or are custom or embedded results, are
                    // tracked as opened sessions. The VPN result is passed to the watcher only
                    // when the VPN's CloseMode is WithConnection and the application is not
                    // PanWatchdog; otherwise the watcher gets null.
                    if (result.Process != null || result is CustomConnectionResult || result is EmbeddedConnectionResult)
                    {
                        if (connection.VPN.CloseMode != VPNCloseMode.WithConnection || connection.VPN.Application == VPNApplication.PanWatchdog)
                        {
                            vpnResult = null;
                        }

                        OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(result, vpnResult, logInfo.TicketNumber));
                    }
                }
            }

            // The entry is added to the most-recently-used list and the main form's controls are
            // refreshed for jumps as well as direct connects.
            MRUConnectionManager.Add(connection);
            if (UIService.FrmMain != null)
            {
                UIService.FrmMain.SetControlStates();
            }

            var embeddedResult = result as EmbeddedConnectionResult;

            if (UIService.MainFormCreated && embeddedResult != null)
            {
                var displayMode = connection.DisplayMode;
            }

            EventManager.ExecuteOnAfterConnect(connection);

            // The after-connect event runs before a jump continues, and AfterConnect on the result
            // runs last, whichever path produced it.
            if (isJump)
            {
                Jump(parameter, result);
            }

            result?.AfterConnect();

            return result;
        }

        /// <summary>
        /// Returns the result of the last entry opened, not of all of them. It returns null for a
        /// null or empty list, or when the user declines the multiple-open confirmation.
        /// </summary>
        public static ConnectionResult OpenConnections(Connection[] connectionList, OpenConnectionParameter parameter)
        {
            if (ArrayUtils.IsNullOrEmpty(connectionList))
            {
                return null;
            }

            // The confirmation appears only when the count is strictly above the threshold. For
            // example, with a threshold of 5, six entries prompt and five do not.
            if (parameter.WarnOnMultipleOpen && OptionManager.Options.MultiOpenConnectionWarning && connectionList.Length > OptionManager.Options.MultiOpenConnectionWarningCount)
            {
                if (!UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmOpenMultiSessions, connectionList.Length)))
                {
                    return null;
                }
            }

            if (parameter.Mode == OpenConnectionMode.OpenViaJump)
            {
                // For OpenViaJump, the list is replaced by what PrepareOpenViaJump returns and the
                // mode is reset to Default. Each replacement entry is then opened normally.
                var conn = PrepareOpenViaJump(connectionList);
                if (conn == null)
                {
                    return null;
                }

                parameter.Mode = OpenConnectionMode.Default;
                connectionList = conn;
            }

            ConnectionResult lastConnection = null;
            foreach (var connection in connectionList)
            {
                // Each entry gets its own clone of the parameter because OpenConnection writes the
                // adjusted mode back into it.
                var tempParam = parameter.Clone();

                lastConnection = OpenConnection(connection, tempParam);

                if (connectionList.Length > 1)
                {
                    // BatchOpenWaitInterval is in seconds. A value of 2 gives 2000 ms between
                    // opens, and 0 falls back to 500 ms. The wait also follows the last entry, and
                    // it is skipped entirely when the list has one item.
                    int interval = OptionManager.Options.BatchOpenWaitInterval * 1000;

                    if (interval == 0)
                    {
                        interval = 500; // Fallback on 500 milliseconds
                    }

                    UIService.Sleep(interval);
                }

                // Pending UI messages are processed after each open so the form stays responsive
                // during a batch.
                ApplicationManager.DoEvents();
            }

            return lastConnection;
        }

        /// <summary>
        /// Copies each entry with copy forced to true, so the input entries are not modified. An
        /// entry is null in the output when its input was null or its alternate host could not be
        /// prepared.
        /// </summary>
        public static Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternateHost, bool applyVPN, bool applyOverrideCredentials)
        {
            var list = new List<Connection>();

            foreach (var conn in connectionList)
            {
                var conn2 = Prepare(conn, applyCredentials, applyAlternateHost, applyVPN, true, applyOverrideCredentials);
                list.Add(conn2);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Builds the ready-to-use entry in order: copy, VPN inheritance, overrides, credentials,
        /// custom port, alternate host, default options and formats, then variables. Returns null
        /// for a null input or a failed alternate host. With copy false, the earlier steps change
        /// the caller's object.
        /// </summary>
        public static Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Interactive)
        {
            if (connection == null)
            {
                return null;
            }

            if (copy)
            {
                connection = connection.Copy();
            }

            // For a File entry the credential link is cleared unless the call is preparing
            // override credentials.
            if (connection.ConnectionType == ConnectionType.File && !isOverrideCredentials)
            {
                connection.CredentialConnectionID = string.Empty;
            }

            if (applyVPN && connection.VPN.Mode == VPNMode.Inherited)
            {
                VPNManager.ApplyInheritedVPN(connection);
            }

            ConnectionOverrideManager.ApplyOverride(connection, OverrideMode.Inherit, applyOverrideCredentials);

            if (applyCredentials)
            {
                // Only the main credential uses the caller's credentialResolveMode; the VPN,
                // gateway, data entry, send-keys and proxy credentials always resolve
                // interactively. VPN credentials are not prepared for PanWatchdog or
                // GlobalProtect.
                CredentialTypeManager.PrepareCredentials(connection, connection.CredentialConnectionID, CredentialRepositoryDestination.Connection, credentialResolveMode: credentialResolveMode);
                if (connection.VPN.Application != VPNApplication.PanWatchdog && connection.VPN.Application != VPNApplication.GlobalProtect)
                {
                    CredentialTypeManager.PrepareCredentials(connection, connection.VPN.VPNCredentialConnectionID, CredentialRepositoryDestination.VPN, connection.VPN.PrivateVaultSearchString, credentialResolveMode: CredentialResolveMode.Interactive);
                }
                CredentialTypeManager.PrepareCredentials(connection, connection.RDP.GatewayCredentialConnectionID, CredentialRepositoryDestination.Gateway, connection.RDP.GatewayPrivateVaultSearchString, credentialResolveMode: CredentialResolveMode.Interactive);
                CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.CredentialConnectionID, CredentialRepositoryDestination.DataEntry, connection.DataEntry.PrivateVaultSearchString, credentialResolveMode: CredentialResolveMode.Interactive);
                CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.SendKeyCredentialConnectionID, CredentialRepositoryDestination.SendKeys, credentialResolveMode: CredentialResolveMode.Interactive);
                CredentialTypeManager.PrepareCredentials(connection, connection.Putty.ProxyCredentialConnectionID, CredentialRepositoryDestination.ProxyCredential, credentialResolveMode: CredentialResolveMode.Interactive);
            }

            // Variables in CustomPort are replaced before parsing. For example, "3390" sets
            // HostPort to 3390, while a value that does not parse as an integer leaves HostPort
            // unchanged.
            if (!string.IsNullOrEmpty(connection.CustomPort) && int.TryParse(VariableManager.ReplaceVariables(connection.CustomPort, connection), out var port))
            {
                connection.HostPort = port;
            }

            if (applyAlternate && !PrepareAlternateHost(connection))
            {
                return null;
            }

            PrepareDefaultOptions(connection);
            PreparePrivateKey(connection);
            PrepareDomainOverride(connection);
            PrepareUserNameFormat(connection);

            var onAfterConnectMacro = connection.Events.AfterConnectionTypingMacro;
            // ApplyVariables returns the object that is returned from here. The typing macro is
            // saved beforehand and put back on that object afterwards.
            var conn = VariableManager.ApplyVariables(false, false, connection);

            // this cannot be resolved because it is only resolve when connecting via the typing macro engine we dont want to modify it
            conn.Events.AfterConnectionTypingMacro = onAfterConnectMacro;

            return conn;
        }

        /// <summary>
        /// Returns true when the load succeeded or offline changes are being synced. In the
        /// logged-off state, it clears the connections and returns true without loading anything.
        /// </summary>
        public static bool RefreshConnections()
        {
            if (IsInLogOffState)
            {
                ClearConnections(true);
                return true;
            }

            var result = LoadConnections(DataSource);

            // When a root connection exists and migration reports a change, the data source is
            // loaded a second time so the migrated entries are what get used.
            if (RootConnectionManager.HasRootConnection && MigrationConnectionManager.MigrateDataSource(DataSourceManager.DataSource, RootConnectionManager.RootConnection, Connections))
            {
                result = LoadConnections(DataSource);
            }

            if (result)
            {
                ImageManager.LoadConnectionImages(connections.ToArray());

                if (PrivateConnectionManager.IsLoaded)
                    ImageManager.LoadConnectionImagesAddHoc(PrivateConnectionManager.Connections);
            }

            RefreshDatasourceID();

            // A data source analytics event is sent only once the manager is ready and the data
            // source ID differs from the last one recorded. currentDataSourceID then remembers the
            // new ID, so repeated refreshes of the same source send nothing.
            if (IsReady && DataSource != null && DataSource.ID != currentDataSourceID)
            {
                currentDataSourceID = DataSource.ID;
                AnalyticsManager.AddDataSourceEvent(DataSource.GetEventInfo(ItemCount));
            }

            return result || OfflineManager.IsSyncingChanges;
        }

        /// <summary>
        /// A null entry triggers a plain full refresh. For a child entry, the parent is refreshed
        /// and the child is then looked up by ID and GroupMain in the reloaded list, which can
        /// yield null if it no longer exists.
        /// </summary>
        public static RefreshConnectionResult RefreshConnections(Connection connection)
        {
            if (connection == null)
            {
                return new RefreshConnectionResult(RefreshConnections());
            }

            if (connection.Parent != null)
            {
                return new RefreshConnectionResult(RefreshConnections(new[] { connection.Parent }).HasRefreshed, FindConnection(connection.ID, connection.GroupMain));
            }

            return RefreshConnections(new[] { connection });
        }

        /// <summary>
        /// Reloads everything and then maps each given entry to its reloaded counterpart by ID and
        /// GroupMain. Virtual filtered views are kept as given instead of being looked up, and
        /// entries that are not found are dropped, so the returned array can be shorter than the
        /// input.
        /// </summary>
        public static RefreshConnectionResult RefreshConnections(Connection[] connectionList)
        {
            bool refreshed = RefreshConnections();

            List<Connection> connections = new List<Connection>();
            foreach (Connection con in connectionList)
            {
                if (con.ConnectionType == ConnectionType.FilteredView && con.GroupDetails.IsVirtual)
                {
                    connections.Add(con);
                    continue;
                }
                Connection c = FindConnection(con.ID, con.GroupMain);
                if (c != null)
                {
                    connections.Add(c);
                }
            }
            return new RefreshConnectionResult(refreshed, connections.ToArray());
        }

        public static void RefreshCounts()
        {
            SetCounts();
        }

        public static void RefreshDatasourceID()
        {
            // Stamps every cached entry with the current data source ID.
            foreach (var item in ConnectionsCache)
            {
                item.DataSourceID = DataSource.ID;
            }
        }

        public static void RefreshDataSourceSettings()
        {
            // The offline check runs before the settings are loaded from the data source, and the
            // settings policies are processed last on the loaded settings.
            GoOfflineIfDataSourceIsNotAvailable(DataSource);
            LoadDataSourceSettingsFromDataSource(DataSource);

            DataSourceManager.ProcesDataSourceSettingsPolicies();
        }

        public static void ResetCache()
        {
            // Clears the remembered loaded data source ID together with the connection, group and
            // role caches.
            loadedDataSourceID = null;
            DataSource.ResetConnectionCache();
            GroupInfoManager.ResetCache();
            RoleManager.ResetCache();
        }

        public static void RestoreConnections(Connection[] newConnections)
        {
            // Clears the current entries, installs the new ones in memory, and then hands the same
            // array to the data source's RestoreConnections.
            ClearConnections(true);
            DoSetConnections(DataSource, newConnections);
            DataSource.RestoreConnections(newConnections);
        }

        public static void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default, bool refreshTreeWhenOffline = true)
        {
            if (connection == null)
            {
                return;
            }

            // Default saves to the private data source when it is current, and Private always
            // does. Any other destination keeps the data source that was passed in.
            switch (destination)
            {
                case ConnectionDataSourceDestination.Default:
                    if (PrivateConnectionManager.IsCurrent)
                    {
                        connectionDataSource = PrivateConnectionManager.PrivateDataSource;
                    }
                    break;
                case ConnectionDataSourceDestination.Private:
                    connectionDataSource = PrivateConnectionManager.PrivateDataSource;
                    break;
            }

            // When offline, the edit goes through SaveOfflineEdit and returns early, so the expiry
            // check and the audit fields below are not applied.
            if (OfflineManager.IsOffline)
            {
                SaveOfflineEdit(connectionDataSource, connection, refreshTreeWhenOffline);
                return;
            }

            if (connectionDataSource.IsExpired)
            {
                UIService.ShowExpiredSubscriptionMessage();
                return;
            }

            // An entry with no CreatedBy that is not found by ID gets creation fields. An entry
            // with no CreatedBy that is found gets neither creation nor update fields, and any
            // other entry gets update fields. All times are in UTC.
            if (string.IsNullOrEmpty(connection.CreatedBy))
            {
                if (FindConnection(connection.ID, null) == null)
                {
                    connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
                    connection.CreationDateTime = DateTime.UtcNow;
                }
            }
            else
            {
                connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                connection.UpdateDateTime = DateTime.UtcNow;
            }

            // The entry and its private attachment are saved, then open sessions are updated with
            // the new info, and the list is re-sorted last.
            DoSaveConnection(connection, original, connectionDataSource);
            DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, connectionDataSource);

            OpenedConnectionManager.UpdateConnectionInfo(connection);
            ReSortConnections();
        }

        public static void SaveDataSourceSettings(DataSourceSettings newDataSourceSettings)
        {
            DataSource.SaveDataSourceSettings(newDataSourceSettings);
            RefreshDataSourceSettings();
        }

        public static string SelectSerial(string connectionName, string serials)
        {
            // Lines that are empty or only whitespace are dropped. The single remaining line is
            // returned untrimmed, and zero or several remaining lines return null. For example,
            // "A\n\n" returns "A", and "A\nB" returns null.
            var lines = StringUtils.SplitLines(serials);

            var list = new List<string>();

            foreach (var str in lines)
            {
                if (!string.IsNullOrEmpty(str.Trim()))
                {
                    list.Add(str);
                }
            }

            if (list.Count == 0)
            {
                return null;
            }

            if (list.Count == 1)
            {
                return list[0];
            }

            return null;
        }

        public static void SetCounts()
        {
            // All counters are reset first and then rebuilt from a snapshot of the connections
            // list, so a partial tally remains if an exception is caught and logged.
            SessionCount = 0;
            GroupCount = 0;
            CredentialCount = 0;
            DataEntryCount = 0;
            DocumentCount = 0;
            CertificateCount = 0;
            ContactCount = 0;
            SessionScriptToolCount = 0;
            SubConnectionCount = 0;
            ItemCount = 0;
            SynchronizerCount = 0;
            VPNCount = 0;

            try
            {
                foreach (var connection in connections.ToArray())
                {
                    if (connection == null)
                    {
                        continue;
                    }

                    // Children are counted before the tunnel skip, so an SSHSFtpTunnel's children
                    // still add to SubConnectionCount even though the tunnel itself is not
                    // counted.
                    SubConnectionCount += connection.Children.Length;

                    if (connection.ConnectionType == ConnectionType.SSHSFtpTunnel)
                    {
                        continue;
                    }

                    if (!connection.SharedTemplate)
                    {
                        ItemCount++;
                    }

                    // The category checks are exclusive and run in this order, so each entry falls
                    // into at most one category. VPN and synchronizer sessions also count in
                    // SessionCount, and certificates also count in DocumentCount.
                    if (ConnectionDefinitionManager.IsGroupType(connection, true))
                    {
                        GroupCount++;
                    }
                    else if (ConnectionDefinitionManager.IsCredentialType(connection, true))
                    {
                        CredentialCount++;
                    }
                    else if (ConnectionDefinitionManager.IsDataEntryType(connection, true))
                    {
                        DataEntryCount++;
                    }
                    else if (ConnectionDefinitionManager.IsSessionType(connection, true))
                    {
                        if (connection.ConnectionType == ConnectionType.VpnConnect)
                        {
                            VPNCount++;
                        }
                        else if (connection.ConnectionType == ConnectionType.Synchronizer)
                        {
                            SynchronizerCount++;
                        }

                        SessionCount++;
                    }
                    else if (ConnectionDefinitionManager.IsSessionScriptToolType(connection, true))
                    {
                        SessionScriptToolCount++;
                    }
                    else if (ConnectionDefinitionManager.IsDocumentType(connection, true))
                    {
                        if (connection.Document.DocumentType == DocumentConnectionType.Certificate)
                        {
                            CertificateCount++;
                        }

                        DocumentCount++;
                    }
                    else if (ConnectionDefinitionManager.IsContactType(connection, true))
                    {
                        ContactCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Applies option-based defaults and fixed defaults to a new entry. The type argument, not
        /// the entry's own ConnectionType, decides the type-specific display and tool settings.
        /// </summary>
        public static void SetDefaultOptions(Connection connection, ConnectionType type)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.Application = OptionManager.Options.DefaultFtpApplication;
            connection.LogMeIn.WebBrowserApplication = OptionManager.Options.DefaultLogMeInApplication;
            connection.VNC.VNCType = OptionManager.Options.DefaultVNCApplication;
            connection.WebBrowserApplication = OptionManager.Options.DefaultWebBrowserApplication;
            connection.OpenEmbedded = OptionManager.Options.DefaultOpenEmbedded;
            connection.UsesSerialPorts = false;
            connection.RDP.RedirectDirectX = false;
            connection.RDP.NetworkLevelAuthentication = true;
            connection.RDP.VideoPlaybackMode = RDPVideoPlaybackMode.Default;
            connection.VNC.VNCEmbeddedType = VNCEmbeddedType.Native;


            if (type == ConnectionType.RemoteFX || type == ConnectionType.WindowsMediaPlayer || type == ConnectionType.SCP)
            {
                connection.DisplayMode = ConnectionDisplayMode.Full;
            }

            if (type == ConnectionType.WebBrowser)
            {
                connection.SubMode = 2;
                connection.DisplayMode = ConnectionDisplayMode.Full;
            }

            connection.DesktopComposition = false;

            if (type == ConnectionType.IntelAMT)
            {
                connection.Tools.IntelAMTIsSupported = true;
            }
        }

        public static void SortConnections(List<Connection> list)
        {
            // A custom DefaultSort takes precedence over SortConnection. The counters are
            // recomputed only when the sort completes; a failure is logged and the counts are left
            // as they were.
            Comparison<Connection> comparison = DefaultSort ?? SortConnection;

            try
            {
                list.Sort(comparison);
                SetCounts();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }
        
        /// <summary>
        /// Orders null entries first and treats entries with the same ID and GroupMain as equal.
        /// Grouped entries come before ungrouped ones, then groups are compared by GroupMain
        /// ignoring case, and higher SortPriority comes first. Names are compared last.
        /// </summary>
        public static int SortConnection(Connection x, Connection y)
        {
            if (x == y)
            {
                return 0;
            }

            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x.ID == y.ID && x.GroupMain == y.GroupMain)
            {
                return 0;
            }

            if (!string.IsNullOrEmpty(x.GroupMain) && string.IsNullOrEmpty(y.GroupMain))
            {
                return -1;
            }

            if (!string.IsNullOrEmpty(y.GroupMain) && string.IsNullOrEmpty(x.GroupMain))
            {
                return 1;
            }

            var stringCompare = string.Compare(x.GroupMain.NullToEmpty(), y.GroupMain.NullToEmpty(), StringComparison.CurrentCultureIgnoreCase);

            if (stringCompare != 0)
            {
                return stringCompare;
            }

            if (x.SortPriority != y.SortPriority)
            {
                // The operands are reversed so larger priorities sort earlier. For example,
                // priority 5 comes before priority 1.
                return y.SortPriority.CompareTo(x.SortPriority);
            }

            if (OptionManager.Options.UseDefaultSort)
            {
                stringCompare = string.Compare(x.NameFormatted.NullToEmpty(), y.NameFormatted.NullToEmpty(), StringComparison.CurrentCultureIgnoreCase);
                return stringCompare;
            }

            // Without UseDefaultSort, names are compared alphanumerically, and equal names are
            // ordered by the numeric ConnectionType value. With UseDefaultSort, the culture name
            // comparison has no further tiebreak.
            var compare = AlphaNumericComparator.Compare(x.NameFormatted.NullToEmpty(), y.NameFormatted.NullToEmpty());

            if (compare == 0)
            {
                return ((int)x.ConnectionType).CompareTo((int)y.ConnectionType);
            }

            return compare;
        }

        #endregion
    }
}

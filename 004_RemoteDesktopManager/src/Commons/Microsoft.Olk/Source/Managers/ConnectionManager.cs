/*
 * Loads, merges, filters, removes and saves connections in the shared static connection list, and
 * prepares connections before they are opened. The merge and set paths both keep
 * Connection.IsLoading raised while they run. Both migrate and initialize new entries, send shared
 * templates and the root connection to their own managers, and feed the rest into the list and the
 * offline cache. The save paths set password and group data before handing the connection to its
 * data source, then report the outcome. The opening helpers check VPN needs, open-mode credentials
 * and whether the log shows the connection as already open, returning false to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// Update document information from path.
        /// </summary>
        public static void UpdateDocument(Connection connection, string path)
        {
            // A null or empty path leaves the connection untouched, so nothing is read, logged or
            // saved.
            if (string.IsNullOrEmpty(path))
                return;

            // Embedded documents keep the file bytes on the connection itself, so the whole
            // connection is saved. Any other document type stores the file as a private attachment
            // instead.
            if (connection.Document.DocumentType == DocumentConnectionType.Embedded)
            {
                // The file is read fully into memory on each call, and Filename keeps only the
                // name part, e.g. "C:\docs\a.pdf" is stored as "a.pdf".
                connection.Document.Data = FileUtils.ReadAllBytes(path);
                connection.Document.Filename = Path.GetFileName(path);
                LogManager.LogDocumentUpdated(connection);
                SaveConnection(DataSourceManager.DataSource, connection);
            }
            else
            {
                // The second argument is the subtype, left empty here, so the attachment is looked
                // up and replaced under an empty subtype.
                var embeddedDataInfo = new EmbeddedDataInfo(path, string.Empty);
                // This call returns false only when the connection or the info is null. The
                // attachment is already saved before the filename check below runs.
                if (DoSaveConnectionPrivateAttachment(connection, embeddedDataInfo, DataSourceManager.DataSource))
                {
                    if (connection.ConnectionType == ConnectionType.Document)
                    {
                        var filename = Path.GetFileName(path);
                        // The save is skipped when the stored name already equals either the bare
                        // filename or the full path, so repeated updates with the same file do not
                        // rewrite the connection.
                        if (connection.Document.Filename != filename && connection.Document.Filename != path)
                        {
                            // Example: with path "C:\docs\a.pdf", FullPath mode stores the whole
                            // path, and any other mode stores "a.pdf".
                            connection.Document.Filename = (connection.Document.DocumentDataMode == DocumentDataMode.FullPath) ? path : filename;
                            LogManager.LogDocumentUpdated(connection);
                            SaveConnection(DataSourceManager.DataSource, connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges a list of changed connections into the in-memory list, then rebuilds that list
        /// from the filtered results. When the list starts empty and every entry is an insert,
        /// entries are collected and added in one batch instead of being merged one at a time.
        /// mergeToOffline decides whether new entries also reach the offline cache.
        /// </summary>
        internal static void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true)
        {
            try
            {
                // The finally block resets IsLoading, so it is cleared even when a step throws or
                // the early return below is taken.
                Connection.IsLoading = true;

                using (DebugStopwatchManager.Create("PrepareConnectionList", true, ProfilerLevel.Parameters))
                {
                    connectionList = PrepareConnectionList(connectionList, true);
                }

                // When preparation leaves nothing to merge, the current list is kept exactly as
                // is, and no filtering runs.
                if (connectionList == null || connectionList.Length == 0)
                    return;

                // Sort to put in cache first.
                var entryToAdd = connectionList.OrderBy(c => c.IntelligentCacheAction)
                            .ThenBy(c => c.ID)
                            .ThenBy(c => c.Groups.Length > 1 && c.GroupMain == c.Groups[0] ? 0 : 1)
                            .ToArray();

                // firstLoaded is true only when the list holds nothing yet and every entry is an
                // insert. No existing entry then needs merging, so entries are gathered and added
                // after the loop.
                var firstLoaded = connections.Count == 0 && entryToAdd.All(c => c.IntelligentCacheAction == IntelligentCacheAction.Insert);
                // Holds the IDs seen in this pass. The sort puts, for each ID and cache action,
                // the entry whose GroupMain equals Groups[0] first, so that copy counts as the
                // first occurrence and later copies with the same ID count as repeats.
                var connectionIds = new HashSet<Guid>();
                var tempSync = new List<Connection>();
                var offlineItems = new List<Connection>();

                // The nested stopwatches only time sections. Each Run/Pause pair brackets one step
                // and does not change what the merge does.
                using (var looptimeProfiler = DebugStopwatchManager.Create("Loop", true, ProfilerLevel.Parameters))
                {
                    Dictionary<Guid, List<Connection>> connectionDictionary = null;

                    using (var layoutMergeWithListTimeProfiler = DebugStopwatchManager.Create("Merge With List", looptimeProfiler, false, false, ProfilerLevel.Parameters))
                    using (var layoutMergeWithListContainsTimeProfiler = DebugStopwatchManager.Create("Merge With List - Contains", looptimeProfiler, false, false, ProfilerLevel.Parameters))
                    using (var layoutOfflineManagerMergeTimeProfiler = DebugStopwatchManager.Create("OfflineManager.Merge", looptimeProfiler, false, false, ProfilerLevel.Parameters))
                    using (var layoutMigrationConnectionManagerTimeProfiler = DebugStopwatchManager.Create("Migrate Connection", looptimeProfiler, false, false, ProfilerLevel.Parameters))
                    using (var initializeTimeProfiler = DebugStopwatchManager.Create("Initialize", looptimeProfiler, false, false, ProfilerLevel.Parameters))
                    {
                        foreach (var connection in entryToAdd)
                        {
                            if (connection == null)
                                continue;

                            // We are migrating connection before adding to offline cache in that we don't have to save and save after migration
                            if (connection.IntelligentCacheAction == IntelligentCacheAction.Insert)
                            {
                                // Only inserts are migrated and initialized, and updates and
                                // deletes pass through unchanged. Migration comes before any
                                // offline merge, so the migrated form is what gets cached.
                                layoutMigrationConnectionManagerTimeProfiler.Run();
                                MigrationConnectionManager.MigrateConnection(dataSource, connection);
                                layoutMigrationConnectionManagerTimeProfiler.Pause();

                                initializeTimeProfiler.Run();
                                connection.Initialize();

                                // Only a connection that has meta information, is expired and
                                // still has the default status gets the fixed status id below. A
                                // status that was already chosen is kept.
                                if (connection.HasMetaInformation && connection.IsExpired && ConnectionStatusManager.IsDefault(connection))
                                {
                                    connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                                }
                                if (string.IsNullOrEmpty(connection.CreatedBy))
                                {
                                    // A blank creator is replaced by the localized unknown label,
                                    // so CreatedBy is not left empty.
                                    connection.CreatedBy = UIResources.lblUnknown;
                                }
                                initializeTimeProfiler.Pause();
                            }

                            // Shared templates go to the template manager and the offline cache,
                            // but never into connectionIds or the batch lists.
                            if (connection.SharedTemplate)
                            {
                                layoutOfflineManagerMergeTimeProfiler.Run();
                                TemplateManager.AddSharedTemplate(connection, false);
                                OfflineManager.Merge(connection);
                                layoutOfflineManagerMergeTimeProfiler.Pause();
                            }
                            else if (connection.ConnectionType == ConnectionType.RootConnection)
                            {
                                // Only an insert replaces the root connection. Other cache actions
                                // on the root are merged into the offline cache only.
                                if (connection.IntelligentCacheAction == IntelligentCacheAction.Insert)
                                {
                                    RootConnectionManager.RootConnection = connection;
                                }
                                layoutOfflineManagerMergeTimeProfiler.Run();
                                OfflineManager.Merge(connection);
                                layoutOfflineManagerMergeTimeProfiler.Pause();
                            }
                            else if (connectionIds.Contains(connection.ID))
                            {
                                // A repeated ID is another copy of a connection that sits in more
                                // than one group. In batch mode it is queued for the list but not
                                // for the offline cache.
                                if (firstLoaded)
                                {
                                    tempSync.Add(connection);
                                }
                                else
                                {
                                    layoutMergeWithListContainsTimeProfiler.Run();
                                    // Unlike the first occurrence, which passes mergeToOffline,
                                    // true and the lookup dictionary, a repeat passes false, false
                                    // and no dictionary.
                                    MergeWithList(connection, false, false, null);
                                    layoutMergeWithListContainsTimeProfiler.Pause();
                                }
                            }
                            else
                            {
                                connectionIds.Add(connection.ID);

                                if (firstLoaded)
                                {
                                    tempSync.Add(connection);
                                    if (mergeToOffline)
                                    {
                                        // offlineItems holds first occurrences only, so each ID
                                        // reaches the batch offline merge at most once.
                                        offlineItems.Add(connection);
                                    }
                                }
                                else
                                {
                                    layoutMergeWithListTimeProfiler.Run();

                                    // The ID lookup is built lazily, once per call, when the first
                                    // non-batched first occurrence is reached. It is not rebuilt
                                    // after later merges in this loop.
                                    if (connectionDictionary == null)
                                    {
                                        // Grouping by ID keeps every copy of a multi-group
                                        // connection under one key, e.g. a connection in two
                                        // groups maps to a two-item list.
                                        connectionDictionary = connections.List.GroupBy(t => t.ID, r => r).ToDictionary(f => f.Key, f => f.ToList());
                                    }

                                    MergeWithList(connection, mergeToOffline, true, connectionDictionary);
                                    layoutMergeWithListTimeProfiler.Pause();
                                }
                            }
                        }
                    }
                }

                // Add sync connection to the list
                if (firstLoaded)
                {
                    using (var mergeFullListTimeProfiler = DebugStopwatchManager.Create("Merge Full List", true, ProfilerLevel.Parameters))
                    using (var connectionsTimeProfiler = DebugStopwatchManager.Create("Connections", mergeFullListTimeProfiler, false, false, ProfilerLevel.Parameters))
                    using (var offlineTimeProfiler = DebugStopwatchManager.Create("Offline", mergeFullListTimeProfiler, false, false, ProfilerLevel.Parameters))
                    {
                        connectionsTimeProfiler.Run();
                        // One AddRange adds the whole batch, replacing the per-item merges used
                        // when the list was not empty.
                        connections.AddRange(tempSync.ToArray());
                        connectionsTimeProfiler.Pause();

                        if (mergeToOffline)
                        {
                            offlineTimeProfiler.Run();
                            // The offline cache gets a single merge call that holds the first
                            // occurrence of each ID.
                            OfflineManager.Merge(offlineItems.ToArray());
                            offlineTimeProfiler.Pause();
                        }
                    }
                }

                Connection[] results;
                using (DebugStopwatchManager.Create("Filter", true, ProfilerLevel.Parameters))
                {
                    // Protected groups are injected before the security filters, so
                    // ExtractProtectedGroups can still read them after the filters remove them.
                    var filteredConnections = InjectProtectedGroups(dataSource);
                    // The filters run in this order: security against the offline state, then role
                    // security, then the data source filters. Each one returns the array passed to
                    // the next.
                    results = FilterSecurity(filteredConnections, OfflineManager.IsOffline);
                    results = SecurityRoleManager.FilterSecurity(results);
                    results = ApplyDataSourceFilters(results);
                    ExtractProtectedGroups(dataSource, filteredConnections, results);
                }

                // The list is cleared and refilled with the filtered results only, so entries
                // merged above that a filter rejects do not remain.
                ClearConnections();

                connections.AddRange(results);

                // Runs last, once the list holds its final contents.
                RootConnectionManager.EnsureRootConnectionExists();
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        /// <summary>
        /// An empty Guid is ignored. Otherwise every entry with this ID is removed, including its
        /// copies in other groups.
        /// </summary>
        internal static void RemoveConnectionByID(Guid id)
        {
            if (id == Guid.Empty)
                return;

            connections.RemoveAll(c => c.ID == id);
        }

        /// <summary>
        /// Removes from result every connection not marked Delete whose main group is the given
        /// group or lies beneath it, disposing the removed items when asked. Returns true if at
        /// least one item was removed.
        /// </summary>
        internal static bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            if (connectionGroup == null || result == null || result.Count == 0)
                return false;

            // Both names are compared with a trailing separator so sibling groups stay apart, e.g.
            // a group named Web does not capture one named WebApps.
            string connectionGroupGroup = StringUtils.EnsureTraillingSlash(connectionGroup.GroupMain);
            bool changed = false;

            // Walking from the end lets items be removed without skipping the item that follows.
            for (int i = result.Count - 1; i > -1; i--)
            {
                var con = result[i];

                // The raw StartsWith test is a quick prefilter. Entries already marked Delete are
                // left in the list.
                if (con.IntelligentCacheAction != IntelligentCacheAction.Delete && con.GroupMain.StartsWith(connectionGroup.Group))
                {
                    if (StringUtils.EnsureTraillingSlash(con.GroupMain).StartsWith(connectionGroupGroup))
                    {
                        result.Remove(con);
                        changed = true;
                        if (dispose)
                        {
                            // Removed items are disposed only when dispose is true. Otherwise the
                            // caller still owns them.
                            con.Dispose();
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Appends the connection to the in-memory list and, when asked, merges the same object
        /// into the offline cache.
        /// </summary>
        private static void AddToList(Connection connection, bool addToOffline)
        {
            connections.Add(connection);
            if (addToOffline)
                OfflineManager.Merge(connection);
        }

        // We could have a child filter and we want to keep it. We assume a child filter will be verify anyway not using the count.
        private static Connection[] ApplyDataSourceFilters(Connection[] connectionList)
        {
            // A null or empty array is returned as it was passed in.
            if (ArrayUtils.IsNullOrEmpty(connectionList))
                return connectionList;
            // With no filters the same array instance is returned. Otherwise a new array with the
            // included connections is built.
            if (DataSource.Filters.HasFilters == false)
                return connectionList;
            return connectionList.Where(c => DataSource.Filters.Include(c)).ToArray();
        }

        /// <summary>
        /// Adjusts the connection for the chosen open mode and may lower the mode to Normal through
        /// the ref parameter. Returns false when the user cancels the login prompt or custom
        /// preparation fails, and true otherwise, including for modes not listed.
        /// </summary>
        private static bool ApplyOpenConnectionMode(Connection connection, ref OpenConnectionMode openConnectionMode)
        {
            switch (openConnectionMode)
            {
                case OpenConnectionMode.Private:
                    // Private mode makes this connection object always use the alternate host.
                    connection.AlternateHostMode = AlternateHostMode.Always;
                    break;

                case OpenConnectionMode.SeamlessClipboard:
                case OpenConnectionMode.ConsoleClipboard:
                case OpenConnectionMode.SharedFolder:
                    // These modes clear every stored host credential and credential reference so
                    // none carry over, and they turn prompting on.
                    connection.HostDomain = string.Empty;
                    connection.HostPassword = string.Empty;
                    connection.HostUserName = string.Empty;
                    connection.CredentialConnectionID = string.Empty;
                    connection.PersonalConnectionID = string.Empty;
                    connection.PromptCredentials = true;

                    // The host handles the prompt only for RDP with the option enabled. In every
                    // other case prompting is turned off, the mode drops to Normal, and the prompt
                    // is shown here instead.
                    if (connection.ConnectionType != ConnectionType.RDP || !OptionManager.Options.RDPOpenPromptCredentialHandleByHost)
                    {
                        connection.PromptCredentials = false;
                        openConnectionMode = OpenConnectionMode.Normal;
                        // The login dialog is prefilled with the RDP user name and domain and an
                        // empty password. Its answers fill the host fields cleared above.
                        var lr = Kernel.UIService.ShowUserLogin(connection.RDP.UserName, connection.RDP.Domain, string.Empty);
                        if (lr.Cancel)
                        {
                            return false;
                        }

                        connection.HostUserName = lr.UserName;
                        connection.HostDomain = lr.Domain;
                        connection.HostPassword = lr.Password;
                    }

                    break;
                // Console and CustomPrivate need no changes and fall through to return true.
                case OpenConnectionMode.Console:
                case OpenConnectionMode.CustomPrivate:
                    break;
                case OpenConnectionMode.CustomMasterPassword:
                    // The open fails here when custom preparation reports false.
                    if (!ConnectionTypeManager.PrepareCustomOpen(connection))
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Prepares a connection just before it is written. It sets the clear-text password field
        /// for the data source mode, records password history and normalizes the group. A null
        /// connection is ignored.
        /// </summary>
        private static void BeforeSaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            if (connection == null)
                return;

            // The mode is read from the DataSource property, while the Metadata case asks
            // connectionDataSource for its value. Modes not listed leave ClearTextPassword as it
            // was.
            switch (DataSource.ClearTextPasswordMode)
            {
                case ClearTextPasswordMode.None:
                    connection.ClearTextPassword = string.Empty;
                    break;
                case ClearTextPasswordMode.Host:
                    // NullToEmpty keeps the field an empty string when no host password is found.
                    connection.ClearTextPassword = ConnectionTypeManager.GetHostPassword(connection, true).NullToEmpty();
                    break;
                case ClearTextPasswordMode.Metadata:
                    connection.ClearTextPassword = connectionDataSource.GetClearTextPassword(connection).NullToEmpty();
                    break;
            }

            // On the first save, when the history is empty, the old password is stored with force
            // so the history starts with the value from before the edit. The current host password
            // is then added.
            if (connection.MetaInformation.PasswordHistory.Length == 0)
            {
                connection.MetaInformation.SavePasswordHistory(connection.OldPassword, force: true);
            }
            connection.MetaInformation.SavePasswordHistory(ConnectionTypeManager.GetHostPassword(connection, false));

            // Group normalization runs last, after the password handling.
            GroupConnectionTypeManager.NormalizeGroup(connection);
        }

        /// <summary>
        /// Returns false only when the log shows the connection as open and the user declines to go
        /// on. A null connection, a disabled warning, an unsupported log, offline mode or an empty
        /// log entry list all return true.
        /// </summary>
        private static bool CheckAlreadyOpened(Connection connection)
        {
            if (connection == null)
                return true;

            if (connection.Events.WarnIfAlreadyOpened == false)
                return true;

            if (DataSource.Log.IsSupported == false || OfflineManager.IsOffline)
                return true;

            // Only the first log entry is shown to the user, even when the log returns several.
            var alreadyOpened = DataSource.Log.GetOpenedConnectionInfo(connection.ID);
            if (alreadyOpened == null || alreadyOpened.Length == 0)
                return true;

            var userName = alreadyOpened[0].Username;
            var loggedUser = alreadyOpened[0].LoggedUserName;
            var connectionUsername = alreadyOpened[0].ConnectionUsername;
            var machineName = alreadyOpened[0].MachineName;
            // A missing start time becomes the default DateTime before it is formatted.
            var date = alreadyOpened[0].StartDateTime.GetValueOrDefault().ToString(FormatManager.GetDateTimeFormat());
            var prompt = alreadyOpened[0].Prompt;
            // The client value passed to the dialog is always "?".
            var client = "?";

            if (!Kernel.UIService.ShowConnectionAlreadyOpenedConfirmation(connection, userName, loggedUser, connectionUsername, machineName, date, prompt, client))
            {
                return false;
            }

            // When the user goes on, the earlier log entry is logged as closed manually, but only
            // if it carries a ConnectionID.
            if (alreadyOpened[0].ConnectionID != null)
            {
                LogManager.LogConnectionClosedManual((Guid)alreadyOpened[0].ConnectionID);
            }

            return true;
        }

        /// <summary>
        /// Returns true when the VPN should be opened before connecting. No VPN application gives
        /// false, and an enabled VPN that is not yet open gives true without asking. Otherwise the
        /// VPN mode decides, and vpnResult is passed through to the ping helper.
        /// </summary>
        private static bool CheckOpenVPN(Connection connection, ref VpnResult vpnResult)
        {
            if (connection.VPN.Application == VPNApplication.None)
                return false;

            if (connection.VPN.Enabled && !VPNManager.IsOpened(connection))
                return true;

            switch (connection.VPN.Mode)
            {
                case VPNMode.AskIfPingFail:

                    // The result is the negation of PingForVPN, so a false result from it means
                    // the VPN is opened.
                    var yesno = PingForVPN(connection, ref vpnResult);
                    return yesno == false;
                case VPNMode.AskCancelAlways:

                    // This mode asks the user each time, and only Yes opens the VPN.
                    var d = Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                    return d == DialogResult.Yes;

                case VPNMode.AskIfNetworkNotFound:
                    // With no adapter name there is nothing to detect, so the VPN is not opened.
                    if (String.IsNullOrEmpty(connection.VPN.DetectNetworkAdapterName))
                        return false;

                    var adapterList = NetworkInterface.GetAllNetworkInterfaces();
                    // Adapter names are compared exactly and case-sensitively, e.g. when no
                    // adapter is named "Corp" this returns true.
                    var notFound = adapterList.All(networkInterface => networkInterface.Name != connection.VPN.DetectNetworkAdapterName);
                    return notFound;

                case VPNMode.AskAlwaysPingSuccess:

                    // A successful ping skips the question. Otherwise the user decides.
                    var pingSuccess = PingForVPN(connection, ref vpnResult);
                    if (pingSuccess)
                        return false;
                    var askDialog = Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                    return askDialog == DialogResult.Yes;

                // Any other mode, including None, returns false.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs the VPN check with no result holder. The finally block then sets the mode to None,
        /// even if the check throws, so a later CheckOpenVPN call on the same object falls to the
        /// default branch of the mode switch.
        /// </summary>
        private static bool CheckOpenVPNJumpHost(Connection connection)
        {
            try
            {
                VpnResult vpnResult = null;
                return CheckOpenVPN(connection, ref vpnResult);
            }
            finally
            {
                connection.VPN.Mode = VPNMode.None;
            }
        }

        /// <summary>
        /// If prompt is ON and VALID it detects if the user wants to go offline.
        /// </summary>
        /// <returns>Returns true if the user asked to go offline</returns>
        private static bool CheckPromptForOfflineMode(BaseConnectionDataSource dataSource)
        {
            // Settings are loaded from the offline store when none are loaded yet, before any
            // other check, even when the prompt is off.
            if (dataSourceSettings == null)
                LoadDataSourceSettingsFromOffline(dataSource);

            if (dataSource.PromptForOfflineMode == false)
                return false;

            // Already verified the current dataSource
            if (dataSource.HasVerifiedPromptForOfflineMode)
                return false;

            // The flag is set before the remaining checks, so the prompt is considered at most
            // once per data source object, whether the question is then skipped, declined or
            // accepted.
            dataSource.HasVerifiedPromptForOfflineMode = true;

            if (dataSource.IsGoingOnline)
                return false;

            if (dataSource.IsOffline)
                return false;

            // Check if Offline Mode is AVAILABLE and  HasSessions
            if (OfflineManager.OfflineModeAvailable(dataSource, true) && dataSource.OfflineEngine.HasSessions)
            {
                if (Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToConnectInOfflineMode) == DialogResult.Yes)
                {
                    // Go offline without prompting for the OfflineMode
                    OfflineManager.GoOffline(dataSource, true);
                    // Success is judged by the global offline state. Only then is IsReady set and
                    // true returned, and otherwise the method falls through to false.
                    if (OfflineManager.IsOffline)
                    {
                        IsReady = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Empties both group lookups and the cached null-group connection, so no stale group entry
        /// stays behind.
        /// </summary>
        private static void ClearGroupCache()
        {
            groupsDictionary.Clear();
            virtualGroupsDictionary.Clear();
            nullGroupConnection = null;
        }

        /// <summary>
        /// Saves a connection through its data source and reports the outcome. A missing data
        /// source is logged and looked up by DataSourceID. BeforeSaveConnection runs even when that
        /// lookup finds nothing, but the save itself is then skipped.
        /// </summary>
        private static void DoSaveConnection(Connection connection, Connection originalConnection, BaseConnectionDataSource connectionDataSource)
        {
            if (connection == null)
                return;

            if (connectionDataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnection:dataSource is null");
                connectionDataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            BeforeSaveConnection(connectionDataSource, connection);

            if (connectionDataSource == null)
                return;

            // PermissionChanged is set before the data source save and reset to false after the
            // result is processed.
            connection.PermissionChanged = PermissionHasChanged(connection, originalConnection);

            // A child connection is saved through its parent, so the whole parent is written.
            var result = connectionDataSource.SaveConnection(connection.IsChild ? connection.Parent : connection);

            // A null result keeps None. True gives SaveWithPassword when the password differs from
            // the original and Save otherwise, and false gives SaveFailed.
            SaveConnectionLogResult saveConnectionLogResult = SaveConnectionLogResult.None;

            if (result.HasValue)
            {
                if (result.Value)
                {
                    if (PasswordHasChanged(connection, originalConnection))
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.SaveWithPassword;
                    }
                    else
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.Save;
                    }
                }
                else
                {
                    saveConnectionLogResult = SaveConnectionLogResult.SaveFailed;
                }
            }

            ProcessSaveResult(saveConnectionLogResult, connection);

            connection.PermissionChanged = false;
        }

        /// <summary>
        /// Compares the permission stamps without regard to case. With either connection null it
        /// reports no change, e.g. a save with no original.
        /// </summary>
        private static bool PermissionHasChanged(Connection connection, Connection originalConnection)
        {
            if (connection == null || originalConnection == null)
                return false;

            return string.Compare(connection.Security.GetPermissionStamp(), originalConnection.Security.GetPermissionStamp(), StringComparison.OrdinalIgnoreCase) != 0;
        }

        /// <summary>
        /// Replaces the connection's private attachment of the given subtype. Returns false only
        /// for a null connection or info, and true even when no data source was found and nothing
        /// was saved.
        /// </summary>
        private static bool DoSaveConnectionPrivateAttachment(Connection connection, EmbeddedDataInfo embeddedDataInfo, BaseConnectionDataSource connectionDataSource)
        {
            if (connection == null)
                return false;

            if (embeddedDataInfo == null)
                return false;

            if (connectionDataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnectionPrivateAttachment:dataSource is null");
                connectionDataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            // An existing attachment with the same subtype is deleted first, but only when a data
            // source is available, so the new save replaces it.
            var existing = AttachmentManager.GetEmbeddedAttachment(connection.ID.ToString(), embeddedDataInfo.SubType);

            if (existing != null && connectionDataSource != null)
            {
                connectionDataSource.Attachment.DeleteAttachment(existing);
            }

            var attachmentItem = new AttachmentItem();

            attachmentItem.IsPrivate = true;

            string fileToSave;
            var tempFile = String.Empty;

            // With no path but raw bytes, the bytes go through a temp file and the attachment gets
            // an empty filename. Otherwise the file at Path is saved under its own name.
            if (string.IsNullOrEmpty(embeddedDataInfo.Path) && embeddedDataInfo.Data != null)
            {
                // The temp file always has the same name, so an earlier copy in the temp directory
                // is overwritten.
                tempFile = FileUtils.Combine(FileManager.TempDirectory, "Embedded.dat");
                File.WriteAllBytes(tempFile, embeddedDataInfo.Data);
                fileToSave = tempFile;
                attachmentItem.Filename = string.Empty;
            }
            else
            {
                fileToSave = embeddedDataInfo.Path;
                attachmentItem.Filename = Path.GetFileName(fileToSave);
            }

            attachmentItem.PrivateSubType = embeddedDataInfo.SubType.NullToEmpty();
            attachmentItem.ConnectionID = connection.ID;

            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);

            if (connectionDataSource != null)
            {
                connectionDataSource.Attachment.SaveAttachment(attachmentItem, fileToSave);
            }

            // tempFile stays empty for path-based saves, so only the temp copy is removed and the
            // source file is not touched.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole connection state with a full list. It clears the list, the offline
        /// cache, shared templates, sync connections and the root connection, then rebuilds them
        /// from the entries not marked Delete.
        /// </summary>
        private static void DoSetConnections(BaseConnectionDataSource dataSource, Connection[] connectionList)
        {
            // The connections are cleared before IsLoading is raised, outside the try block.
            ClearConnections(true);

            try
            {
                Connection.IsLoading = true;

                connectionList = PrepareConnectionList(connectionList, false);

                // A null prepared list becomes an empty array, so the stores below are still
                // cleared.
                if (connectionList == null)
                    connectionList = new Connection[0];

                OfflineManager.Clear(dataSource, false);

                TemplateManager.SharedTemplates.Clear();
                SyncTypeManager.SyncConnections.Clear();
                RootConnectionManager.Clear();

                foreach (var con in connectionList)
                {
                    if (con != null && con.IntelligentCacheAction != IntelligentCacheAction.Delete)
                    {
                        // Migration DataSource to DataSourceID
                        MigrationConnectionManager.MigrateConnection(dataSource, con);

                        con.Initialize();

                        // The root connection is kept aside and is not added to the list or the
                        // offline cache.
                        if (con.ConnectionType == ConnectionType.RootConnection)
                        {
                            RootConnectionManager.RootConnection = con;
                            continue;
                        }

                        // Unlike the merge path there is no meta information check here: any
                        // expired connection that still has the default status gets the fixed
                        // status id.
                        if (con.IsExpired)
                        {
                            if (ConnectionStatusManager.IsDefault(con))
                            {
                                con.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                            }
                        }

                        if (string.IsNullOrEmpty(con.CreatedBy))
                        {
                            con.CreatedBy = UIResources.lblUnknown;
                        }

                        if (con.SharedTemplate)
                        {
                            TemplateManager.AddSharedTemplate(con, false);
                        }
                        else if (con.Groups.Length > 1)
                        {
                            // For a connection in several groups, only the copy whose GroupMain is
                            // its first group goes to the offline cache, so each ID is cached
                            // once. Single-group entries always go.
                            string mainGroup = con.Groups[0];
                            AddToList(con, con.GroupMain == mainGroup);
                        }
                        else
                        {
                            AddToList(con, true);
                        }
                    }
                }
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        /// <summary>
        /// On first load, with a positive StartupDelay and outside console mode, shows a wait
        /// dialog while sleeping StartupDelay seconds, e.g. 5 gives a 5000 ms sleep.
        /// </summary>
        private static void DoStartupDelay()
        {
            if (firstLoad && OptionManager.Options.StartupDelay > 0 && !ConsoleManager.ConsoleMode)
            {
                Kernel.UIService.ShowWaitProgress(MsgResources.InitialStartupDelay, () =>
                {
                    // Pending UI events are processed before the sleep starts.
                    ApplicationManager.DoEvents();
                    Kernel.UIService.Sleep(OptionManager.Options.StartupDelay * 1000);
                });
            }
        }

        /// <summary>
        /// Prepare a connection for open
        /// </summary>
        /// <param name="checkAlreadyOpened">Check if connection is already opened and rise a warning if event option is set</param>
        /// <param name="applyCredentials">Handle connection credentials personal or shared</param>
        /// <returns>Connection which might be a new instance</returns>
        private static Connection ExtractData(Connection connection, bool checkAlreadyOpened, bool applyCredentials)
        {
            if (connection == null)
            {
                // nothing to do
                return null;
            }

            var typePoco = ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType);
            // Credential and DataEntry connections pass even without a type definition. Any other
            // type without one returns null.
            if (typePoco == null && connection.ConnectionType != ConnectionType.Credential && connection.ConnectionType != ConnectionType.DataEntry)
            {
                // nothing to do
                return null;
            }

            // The already-opened check runs only when asked. If the user declines, null is
            // returned.
            if (checkAlreadyOpened && !CheckAlreadyOpened(connection))
            {
                // already opened
                return null;
            }

            // Only applyCredentials varies here. The other flags passed to Prepare are fixed for
            // this path.
            return Prepare(connection, applyCredentials, false, false, true, true, false);
        }

        private static void ExtractProtectedGroups(BaseConnectionDataSource dataSource, Connection[] connectionsWithProtectedGroups, Connection[] results)
        {
            // Extract Universal and Sync information BEFORE the FilterSecurity which removed protected group which could contain a sub Sync Connection
            if (SecurityManager.IsAdministrator == false && dataSource != null)
            {
                // The extraction is skipped for administrators and when no data source is given.
                dataSource.ExtractProtectedGroups(connectionsWithProtectedGroups, results);
            }
        }
    }
}

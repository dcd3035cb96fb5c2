/*
 * Loads and refreshes the connection list for a data source, choosing between the offline cache
 * and a live fetch. LoadConnections is the entry point: it compares the data source with the one
 * recorded by the last load, decides whether anything changed, and then calls
 * LoadConnectionsFromOffline and/or LoadConnectionsFromDataSource. Whatever path it takes, its
 * finally block records the loaded IDs, filters the shared connection list, syncs offline edits,
 * and restarts the refresh timer only when IsReady ended up true. The loaded-ID fields, firstLoad
 * and IsReady are static state shared between calls, so each load depends on what the previous one
 * left behind.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// ID of the data source handled by the last LoadConnections call. IsLoadedDataSource
        /// treats null or empty as "nothing loaded".
        /// </summary>
        private static string loadedDataSourceID = null;
        /// <summary>
        /// Repository ID of the last load, stored lower-cased by LoadConnections and compared
        /// case-insensitively.
        /// </summary>
        private static string loadedRepositoryID = null;
        private static BaseConnectionDataSource currentDataSource = null;
        private static Guid currentDataSourceID;
        private static DataSourceSettings dataSourceSettings = null;
        private static Connection nullGroupConnection = null;

        /// <summary>
        /// Clear the Loaded Data Source forcing the Reload of the Connections.
        /// </summary>
        public static void ClearLoadedDataSource()
        {
            // Emptying both IDs makes IsLoadedDataSource return false. The next LoadConnections
            // therefore sees dsChanged as true and clears and reloads everything.
            ConnectionManager.loadedDataSourceID = string.Empty;
            ConnectionManager.loadedRepositoryID = string.Empty;
        }

        /// <summary>
        /// Refresh the Connections from the Current Data Source.
        /// </summary>
        /// <returns>True if new connections was loaded</returns>
        public static bool LoadConnections(BaseConnectionDataSource dataSource)
        {
            // The whole load runs inside a profiling scope whose label includes the data source
            // type and name.
            using (DebugStopwatchManager.Create($"LoadConnections [{dataSource.TypeName} : {dataSource}]{GetArchitectureText()}", true, ProfilerLevel.All))
            {
                // The timer is stopped for the duration of the load. Only the finally block
                // restarts it, and only when IsReady is true, so a failed or cancelled load leaves
                // periodic refresh off.
                ConnectionManager.refreshTimer.Enabled = false;

                // Filled only when a change is detected. It stays null otherwise and is handed to
                // SyncOfflineEdits in the finally block either way.
                List<OfflineChange> offlineChanges = null;
                var dsChanged = false;

                try
                {
                    //Clear force the reload all the data from the data source
                    dsChanged = !ConnectionManager.IsLoadedDataSource(dataSource);

                    //Clear security cache
                    if (dsChanged)
                    {
                        // A different data source must not reuse the previous one's security
                        // state, so the provider caches and the cached settings are dropped first.
                        SecurityProviderManager.Clear();
                        DataSourceManager.DataSource.ClearSecurityProvider();
                        dataSourceSettings = null;
                    }

                    //Prompt for offline mode when the data source is not available
                    //If the mode is available and the user choose offline mode the connection to the database won't be established
                    if (ConnectionManager.CheckPromptForOfflineMode(dataSource))
                    {
                        // Returning here still runs the finally block, which records this data
                        // source as loaded and filters the existing list.
                        return dsChanged;
                    }

                    //When offline use the offline data
                    if (OfflineManager.IsOffline)
                    {
                        // Example: on a later load that switches data source while offline,
                        // firstLoad is false and dsChanged is true, so the offline cache is
                        // reloaded. A first load with an empty list also reloads. Otherwise the
                        // current list is kept and false is returned.
                        if ((!firstLoad && dsChanged) || connections == null || connections.Count == 0)
                        {
                            ConnectionManager.ClearConnections(true);
                            // The IDs are cleared here, but the finally block writes this data
                            // source's IDs back after the offline load.
                            ConnectionManager.ClearLoadedDataSource();
                            ConnectionManager.LoadConnectionsFromOffline(dataSource, true);
                            return true;
                        }
                        else
                        {
                            //No refresh needed.
                            return false;
                        }
                    }
                    else
                    {
                        DoStartupDelay();
                    }

                    //When Changing the data source or connecting to an old version of RDM clear the previous data and get the connections
                    if (dsChanged || !dataSource.SupportIntelligentCaching || dataSource.VersionEqual(BaseConnectionDataSource.MinVersion))
                    {
                        ConnectionManager.ClearConnections(true);
                        TemplateManager.SharedTemplates.Clear();
                        SyncTypeManager.SyncConnections.Clear();
                        RootConnectionManager.Clear();
                    }

                    // A SQL Server data source using integrated security is stopped before any
                    // loading.
                    if (dataSource is SQLServerConnectionDataSource sqlserverDatasource && sqlserverDatasource.IntegratedSecurity)
                    {
                        // The user can continue or ask for details. A No result opens a help page
                        // in the browser.
                        if (UIService.ShowYesNoCancelMessage(null, "Integrated Security authentication is not supported.", Properties.UIResources.butContinue, Properties.UIResources.butDetails, null) == System.Windows.Forms.DialogResult.No)
                        {
                            WebBrowserService.OpenBrowser("https://forum.vendor.example/topic30175-integrated-security-on-sql-server-data-source-doesnt-work-with-rdm-mac-.aspx");
                        }

                        // Marking the load as not ready and user-cancelled keeps the finally block
                        // from starting the refresh timer. Returning true tells the caller the
                        // view must change.
                        IsReady = false;
                        DataSource.UserCancelled = true;
                        return true;
                    }

                    var result = true;
                    var hasOfflineEdits = false;
                    // An enterprise data source opened without an enterprise registration gets an
                    // empty list. result stays true, so callers refresh to show it.
                    if (dataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition)
                    {
                        //When downgrading clear the connections
                        ConnectionManager.ClearConnections(true);
                    }
                    else
                    {
                        // Security change is evaluated before the offline and cancel checks below,
                        // so it runs even when those checks return early.
                        var hasSecurityChanged = HasSecurityChanged(dataSource);
                        //When Offline load the connection from the offline XML file
                        if (dataSource.IsOffline)
                        {
                            LoadConnectionsFromOffline(dataSource, true);
                            return true;
                        }

                        if (dataSource.UserCancelled)
                        {
                            return false;
                        }

                        // A security change counts as a content change and forces the reload path.
                        var hasChanged = HasChanged(dataSource) || hasSecurityChanged;

                        LogManager.LogDebug($"reload: {dsChanged} hasSecurityChanged: {hasSecurityChanged} hasChanged: {hasChanged}", DebugLevel.Notice);

                        if (dsChanged || hasChanged)
                        {
                            // Offline edits are collected before the resets below touch offline
                            // state. They are replayed later by SyncOfflineEdits in the finally
                            // block.
                            offlineChanges = GetOfflineEdits(dataSource);
                            hasOfflineEdits = !ArrayUtils.IsNullOrEmpty(offlineChanges);

                            // On advanced data sources a security change invalidates the user
                            // context, the offline store and the current list together.
                            if (hasSecurityChanged && dataSource.IsAdvancedDataSource)
                            {
                                SecurityManager.ResetUserSecurityContextAndCaches();
                                OfflineManager.Reset(dataSource);
                                ConnectionManager.ClearConnections(true);
                            }

                            // Records whether a wait dialog was shown, so the finally block hides
                            // only a dialog this call opened.
                            var showProgress = ShowFirstLoadWaitInProgress();
                            try
                            {
                                //Load the security and connections from the offline XML if the security has not changed
                                //Otherwise the offline mode is disabled for the next security load.
                                if (!hasSecurityChanged)
                                {
                                    // If the offline security loads but its settings are rejected,
                                    // the load ends not ready. It returns dsChanged, so a switched
                                    // data source still reports a change.
                                    if (OfflineManager.LoadSecurity(dataSource))
                                    {
                                        if (!ProcessDataSourceSettings(dataSource))
                                        {
                                            IsReady = false;
                                            return dsChanged;

                                        }

                                    }

                                    // With force false, LoadConnectionsFromOffline returns false
                                    // only when the offline data has no root connection. In that
                                    // case hasChanged is forced true and caches are reset, so the
                                    // live fetch below rebuilds everything.
                                    if (!LoadConnectionsFromOffline(dataSource, false))
                                    {
                                        hasChanged = true;
                                        //If no connection could be loaded clear and fail back on the data source
                                        dataSource.ResetConnectionCache();
                                        SecurityManager.ResetUserSecurityContextAndCaches();
                                        OfflineManager.Reset(dataSource);
                                    }
                                }

                                LoadConnectionsLogDebug(dataSource);

                                //Load the connections from the data source
                                LoadConnectionsFromDataSource(dataSource, hasChanged);
                            }
                            finally
                            {
                                if (showProgress)
                                {
                                    UIService.HideWaitProgress();
                                }
                            }
                        }
                        else
                        {
                            // Nothing changed, so no new connections were loaded. Overrides below
                            // can still turn the result back to true.
                            result = false;
                        }

                        if (LoadConnectionOverrides(dataSource))
                        {
                            result = true;
                        }
                    }
                    // Pending offline edits also count as a change, because syncing them in the
                    // finally block alters the list.
                    return result || hasOfflineEdits;
                }
                catch (Exception exception)
                {
                    // Errors the handler does not accept are logged and reported as no change.
                    if (!ErrorManager.HandleError(exception))
                    {
                        LogManager.HandleException(exception);
                        return false;
                    }
                    else
                    {
                        // Handled errors report a change when the data source switched, the load
                        // ended not ready, or the app went offline, so the UI refreshes in those
                        // states.
                        return dsChanged || !IsReady || OfflineManager.IsOffline;
                    }
                }
                finally
                {
                    // Runs on every exit, including early returns and exceptions. The next call
                    // then compares against this data source.
                    ConnectionManager.loadedDataSourceID = dataSource.ID.ToString();
                    ConnectionManager.loadedRepositoryID = dataSource.RepositoryID.ToLowerInvariant();

                    RepositoryManager.InvokeRepositoryChanged(null);
                    RepositoryManager.CheckRootMasterPassword(dataSource);

                    //Filter the connections
                    if (connections != null)
                    {
                        // The list is copied to an array first because ClearConnections(false)
                        // empties the shared list before the filtered items are added back.
                        Connection[] list = connections.ToArray();
                        // Filtering is applied in a fixed order: connection security (offline
                        // aware), then security roles, then data source filters. Each step works
                        // on the previous step's output.
                        list = ConnectionManager.FilterSecurity(list, OfflineManager.IsOffline);

                        list = SecurityRoleManager.FilterSecurity(list);
                        list = ApplyDataSourceFilters(list);

                        ClearConnections(false);

                        // An empty or null filter result leaves the list empty rather than adding
                        // nothing-valued entries.
                        if (!ArrayUtils.IsNullOrEmpty(list))
                        {
                            connections.AddRange(list);
                        }

                        SyncTypeManager.SetSyncConnections(connections.List);
                    }

                    ConnectionManager.SyncOfflineEdits(offlineChanges);

                    FavoriteManager.LoadFolders(dataSource);

                    ConnectionManager.ReSortConnections();

                    SecurityManager.ApplyDataSourceSettings();

                    // From here on, an offline reload at the start of LoadConnections happens only
                    // when the data source changes or the list is empty.
                    firstLoad = false;

                    UIService.FrmMain.RefreshRepositories();
                    // Offline data processing and the timer restart depend on IsReady.
                    // LoadConnectionsFromDataSource sets it false on entry and true only on its
                    // success paths.
                    if (ConnectionManager.IsReady)
                    {
                        OfflineManager.ProcessOfflineData();
                        StartRefreshTimer();
                    }
                }
            }
        }
        
        /// <summary>
        /// With a null data source the cached settings are cleared. Otherwise they are replaced
        /// with the copy kept by OfflineManager.
        /// </summary>
        public static void LoadDataSourceSettingsFromOffline(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                DataSourceSettings = null;
            }
            else
            {
                DataSourceSettings = OfflineManager.GetDataSourceSettings(dataSource);
            }
        }

        /// <summary>
        /// Load the connection from the offline XML file.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="force">Force the cleanup of the connections</param>
        /// <returns>True if some connections were loaded</returns>
        public static bool LoadConnectionsFromOffline(BaseConnectionDataSource dataSource, bool force = false)
        {
            // Settings are refreshed from the offline store before any early return, so even a
            // skipped load updates DataSourceSettings.
            ConnectionManager.LoadDataSourceSettingsFromOffline(dataSource);

            //Force create a new connections list when changing the data source
            if (!force && ConnectionManager.IsLoadedDataSource(dataSource))
            {
                return true;
            }

            // With no offline file and no offline support, there is nothing to preload. True is
            // returned so callers do not treat this as a missing root connection.
            if (!System.IO.File.Exists(OfflineManager.OfflineFileName(dataSource)) && !dataSource.SupportOfflineMode)
            {
                return true;
            }

            // When the offline mode is not allowed at the Available level, preloading is skipped
            // but still reported as success.
            if (!OfflineManager.AllowOffline(OfflineMode.Available))
            {
                return true;
            }

            using (DebugStopwatchManager.Create($"{nameof(OfflineManager)}.{nameof(OfflineManager.LoadConnections)}", true, ProfilerLevel.All))
            {
                ProfileService.LogDebug($"Offline engine: {OptionManager.Options.OfflineEngineType}", ProfilerLevel.All);
                var allConnections = OfflineManager.PreloadConnections(dataSource).ToList();

                // Regular connections exclude shared templates and the root connection, which are
                // routed to their own managers below. Clones are added, not the preloaded
                // instances.
                var connections = allConnections.Where(c => !c.SharedTemplate && c.ConnectionType != ConnectionType.RootConnection)
                    .Select(c => c.Clone(true, true))
                    .ToArray();

                // force replaces the list. Without it, the preloaded connections are appended to
                // whatever is already there.
                if (force)
                {
                    ConnectionManager.connections.Clear();
                }

                ConnectionManager.connections.AddRange(ConnectionManager.PrepareConnectionList(connections, true));
                ConnectionManager.connections.Sort(false);

                // Shared templates are always replaced from the preloaded set, whatever the value
                // of force.
                TemplateManager.SharedTemplates.Clear();

                TemplateManager.SharedTemplates.AddRange(allConnections.Where(c => c.SharedTemplate));

                BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Preloaded: {ConnectionManager.connections.Count}"), ProfilerLevel.Affectation);

                if (dataSource.CachingEnabled)
                {
                    ConnectionManager.LogConnectionCacheInfo(dataSource);
                }

                var rootConnection = allConnections.FirstOrDefault(c => c.ConnectionType == ConnectionType.RootConnection);

                // This is the only false result: the cached data held no root connection.
                // LoadConnections uses it to fall back on a full live reload.
                if (rootConnection == null)
                {
                    return false;
                }

                RootConnectionManager.RootConnection = rootConnection;
            }
            return true;
        }

        /// <summary>
        /// Logs nothing unless the data source exists and has caching enabled. Otherwise it logs
        /// the cache version as hex and the cache ID.
        /// </summary>
        internal static void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            if (!dataSource.CachingEnabled)
            {
                return;
            }

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Version: 0x{dataSource.ConnectionCacheVersion.ByteArrayToHexString()}"), ProfilerLevel.Affectation);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"CacheID: {dataSource.ConnectionCacheID}"), ProfilerLevel.Affectation);
        }

        /// <summary>
        /// True only when the data source is non-null, a load has been recorded, and both its ID
        /// and repository ID match the recorded ones, ignoring case. Example: a recorded ID that
        /// differs from dataSource.ID only in letter case still matches.
        /// </summary>
        private static bool IsLoadedDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(ConnectionManager.loadedDataSourceID))
            {
                return false;
            }

            if (!string.Equals(ConnectionManager.loadedDataSourceID, dataSource.ID.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (!string.Equals(ConnectionManager.loadedRepositoryID, dataSource.RepositoryID, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every outcome except "data source online and no offline prompt taken" ends in
        /// UserCancelConnectionException, so callers abort the online load whenever it returns by
        /// throwing.
        /// </summary>
        private static void GoOfflineIfDataSourceIsNotAvailable(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            //Check if the Data Source is available
            if (!DataSourceManager.IsDataSourceOnline(dataSource))
            {
                // Offline switching is offered only when offline mode is available. The data
                // source can accept it automatically, or the user confirms.
                if (OfflineManager.OfflineModeAvailable(dataSource, true, null))
                {
                    if (dataSource.AutoGoOffline || UIService.ShowYesNoQuestionMessage(Properties.MsgResources.TheDataSourceIsOfflineDoYouWantToConnectInOfflineMode) == System.Windows.Forms.DialogResult.Yes)
                    {
                        dataSource.HasVerifiedPromptForOfflineMode = true;

                        // Even after successfully going offline the method throws. IsReady is set
                        // first so the offline state counts as usable.
                        OfflineManager.GoOffline(dataSource, true);

                        if (OfflineManager.IsOffline)
                        {
                            IsReady = true;
                        }
                        throw new UserCancelConnectionException();
                    }
                }

                // Reached when offline mode is unavailable or the user declines it.
                UIService.ShowErrorMessage(Properties.MsgResources.TheDataSourceIsOffline, false);
                throw new UserCancelConnectionException();
            }

            if (CheckPromptForOfflineMode(dataSource))
            {
                throw new UserCancelConnectionException();
            }
        }

        /// <summary>
        /// Returns true only when the user overrides changed and were reloaded. LoadConnections
        /// treats that as a change even if the connections did not change.
        /// </summary>
        private static bool LoadConnectionOverrides(BaseConnectionDataSource dataSource)
        {
            //Reload the user connections overrides if needed
            if (HasConnectionOverridesChanged(dataSource))
            {
                using (DebugStopwatchManager.Create("Reload connection overrides", true, ProfilerLevel.All))
                {
                    ConnectionOverrideManager.ConnectionUserOverridesSaverString = dataSource.Security.GetConnectionOverrides();
                    // After the stored override string is replaced, each loaded connection's
                    // override mode is reset.
                    connections.List.ForEach(c => c.ResetOverrideMode());
                }

                return true;
            }


            return false;
        }

        /// <summary>
        /// Load the connections from the current data source.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="hasChanged">True if the connections has changed and needs to be reloaded</param>
        private static void LoadConnectionsFromDataSource(BaseConnectionDataSource dataSource, bool hasChanged)
        {
            if (dataSource == null)
            {
                return;
            }

            using (DebugStopwatchManager.Create(nameof(LoadConnectionsFromDataSource), true, ProfilerLevel.All))
            {
                // Every early return below leaves IsReady false. LoadConnections reads that in its
                // finally block and then skips offline processing and the timer restart.
                IsReady = false;

                if (!ValidatePolicies())
                {
                    return;
                }

                //When the data source has changed load the setting from the data source
                if (hasChanged)
                {
                    // Fetching settings also saves offline data and applies policies. A rejected
                    // policy surfaces as UserCancelConnectionException.
                    using (DebugStopwatchManager.Create(nameof(LoadDataSourceSettingsFromDataSource), true, ProfilerLevel.All))
                    {
                        LoadDataSourceSettingsFromDataSource(dataSource);
                    }

                    //When changing data source the offline settings need to be reload
                    //So that we don't copy settings from the previous data source
                    if (OfflineManager.IsOffline)
                    {
                        // If applying the new settings switched the app to offline, the live load
                        // stops here.
                        return;
                    }

                    if (!ProcessDataSourceSettings(dataSource))
                    {
                        return;
                    }
                }
                else
                {
                    using (DebugStopwatchManager.Create($"{nameof(BaseConnectionDataSource.GetDataSourceSettings)} - NoChange", true, ProfilerLevel.All))
                    {
                        // When nothing changed, settings are fetched from the data source only if
                        // none are cached yet. Policies are still applied each time.
                        if (ConnectionManager.DataSourceSettings == null)
                        {
                            ConnectionManager.DataSourceSettings = dataSource.GetDataSourceSettings();
                        }
                    }

                    if (!DataSourceManager.ApplyPolicies(ConnectionManager.DataSourceSettings))
                    {
                        throw new UserCancelConnectionException();
                    }
                }

                //Check if the data source require Two Factor Auth
                if (dataSource.IsTwoFactorLocked)
                {
                    // A two-factor-locked data source must be unlocked before anything else is
                    // read from it.
                    if (!LockManager.EnsureDataSourceUnlockedTwoFactor())
                    {
                        return;
                    }
                }

                //Check if trial has expired
                if (dataSource.IsAdvancedDataSource && RegistrationManager.IsTrialExpired)
                {
                    UIService.ShowValidationMessage(String.Format(Properties.MsgResources.TheDataSourceXCantBeLoadedWithAnExpiredTrial, dataSource.Name));
                    return;
                }

                //Validate the RDMO database structure to prevent crash
                if (dataSource.DataSourceType == DataSourceType.SQLServer)
                {
                    if (!ValidateRDMODataSource(dataSource))
                    {
                        return;
                    }
                }

                //Initialize the data source if needed to create a new entries
                if (!dataSource.Initialize())
                {
                    return;
                }

                //Upgrade the database if needed
                if (!DataSourceManager.UpgradeDatabase())
                {
                    return;
                }

                //Start the security provider and check the user name
                if (!SecurityManager.LoadSecurity(dataSource))
                {
                    // Failed security loading is reported as a credentials error that includes the
                    // user name that was tried.
                    throw new UserSecurityConnectionException(string.Format(Properties.MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials + "\r\n\r\n{0}",
                        Properties.UIResources.lblUserName + ": " + SecurityManager.SecurityDataSource.CurrentLoggedUserName));
                }

                //Initialize the security provider with the data source
                if (DataSourceSettings != null && !SecurityProviderManager.Provider.Initialize(dataSource, DataSourceSettings.SecurityProviderSettings))
                {
                    LogManager.LogDebug($"{Properties.MsgResources.UnableToInitializeTheSecurityProvider}\r\n\r\n{SecurityProviderManager.Provider.Name}");
                    return;
                }

                LoadConnectionsFromDataSourceLogMessages();

                var user = SecurityManager.GetCurrentLoggedInUser();

                //Validate if the user has access to the data source
                if (!SecurityManager.UserHasAccess(user, UserHasAccessMode.SecondChance))
                {
                    if (!SecurityManager.UserAlreadyLostAccess && !dataSource.IsGoingOnline)
                    {
                        UIService.ShowMessage(Properties.MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator);
                    }
                    SecurityManager.UserAlreadyLostAccess = false;
                    return;
                }                              

                // Access is checked against the repository configured on
                // ConnectionManager.DataSource.
                if (!RepositoryManager.HasAccessToRepository(ConnectionManager.DataSource.RepositoryID))
                {
                    var repositories = RepositoryManager.Repositories;

                    // With no accessible repositories at all, the user sees an error naming the
                    // repository: its name, "default" for an empty ID, or "n/a".
                    if (ArrayUtils.IsNullOrEmpty(repositories))
                    {
                        var repository = ConnectionManager.DataSource.Security.GetRepository(ConnectionManager.DataSource.RepositoryID);

                        var repositoryName = repository != null ? repository.Name : string.IsNullOrEmpty(ConnectionManager.DataSource.RepositoryID) ? Properties.UIResources.lblDefault : "n/a";
                        var message = string.Format(Properties.MsgResources.UserXHasNotBeenGrantedAccessRightsToRepositoryYPleaseContactYourSystemAdministrator, SecurityManager.CurrentLoggedUserName, repositoryName);
                        UIService.ShowErrorMessage(message, false);
                        throw new UserCancelConnectionException();
                    }
                    else
                    {
                        //Fall back on the first repository name ordered by A-Z
                        var repository = repositories.OrderBy(r => r.Name).First();

                        // IDs are copied into locals so the queued action captures plain values
                        // rather than the data source object.
                        var repoID = repository.ID;
                        var dataSourceID = dataSource.ID;
                        // The switch is queued through ThreadManager with the argument 100. The
                        // current load is then cancelled by the exception below, and the queued
                        // action saves the new repository ID in options, changes repository and
                        // refreshes the UI.
                        ThreadManager.Push(new Action(() =>
                        {
                            var dsToChange = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == dataSourceID);
                            if (dsToChange == null)
                            {
                                return;
                            }

                            dsToChange.RepositoryID = repoID.ToString();
                            OptionManager.SaveOptions(true);

                            RepositoryManager.ChangeRepository(repoID);

                            UIService.FrmMain.RefreshRepositories();
                            UIService.RefreshView();
                        }), 100);

                        throw new UserCancelConnectionException();
                    }
                }

                //Load the connections
                if (hasChanged)
                {
                    Connection[] connections;
                    using (DebugStopwatchManager.Create(nameof(BaseConnectionDataSource.GetConnections), true, ProfilerLevel.All))
                    {
                        connections = dataSource.GetConnections();

                        // Master key handling runs once per data source, and only for XML data
                        // sources that support a master key.
                        if (!DataSource.HasPromptedForMasterKey && DataSource.SupportMasterKey && DataSource is BaseXmlConnectionDataSource xmlDataSource)
                        {
                            if (StringUtils.IsNullOrEmpty(xmlDataSource.MasterKey))
                            {
                                // With no stored key, the change dialog is shown only when
                                // prompting is configured and no password is set. Its result
                                // decides whether the prompt counts as done.
                                if (xmlDataSource.PromptForMasterKeyPassword && string.IsNullOrWhiteSpace(xmlDataSource.MasterKeyPassword))
                                {
                                    DataSourceManager.DataSource.HasPromptedForMasterKey = ActionService.ChangeMasterKey();
                                }
                            }
                            else
                            {
                                // A stored key is copied into the password, and the prompt is
                                // marked as done without asking.
                                xmlDataSource.MasterKeyPassword = xmlDataSource.MasterKey.FromSecureString();
                                DataSourceManager.DataSource.HasPromptedForMasterKey = true;
                            }
                        }
                    }

                    // Only a root connection whose offline action is Disabled, Session or
                    // Available replaces the current root. Any other value keeps the previous
                    // root.
                    var rootConnection = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.RootConnection && (c.OfflineAction == OfflineAction.Disabled || c.OfflineAction == OfflineAction.Session || c.OfflineAction == OfflineAction.Available));
                    if (rootConnection != null)
                    {
                        RootConnectionManager.RootConnection = rootConnection;
                    }

                    // IsReady is set before merging, so the list is treated as ready while
                    // connections are applied.
                    IsReady = true;

                    // With caching enabled, the fetched connections are merged into the existing
                    // list. Otherwise the list is set directly from them.
                    if (dataSource.CachingEnabled)
                    {
                        using (DebugStopwatchManager.Create(nameof(DoMergeConnections), true, ProfilerLevel.All))
                        {
                            DoMergeConnections(dataSource, connections, true);
                        }
                    }
                    else
                    {
                        using (DebugStopwatchManager.Create(nameof(DoSetConnections), true, ProfilerLevel.All))
                        {
                            DoSetConnections(dataSource, connections);
                        }
                    }
                }
                else
                {
                    // No change means the existing list is already current.
                    IsReady = true;
                }

                //Save the connections to the offline XML file
                OfflineManager.Save(dataSource);
            }
        }

        /// <summary>
        /// Logs only for data sources that support offline mode. The ",10" format right-aligns each
        /// value in ten characters.
        /// </summary>
        private static void LoadConnectionsFromDataSourceLogMessages()
        {
            if (!DataSource.SupportOfflineMode)
            {
                return;
            }

            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblOfflineMode} : {OfflineManager.OfflineMode,10}"), ProfilerLevel.Configuration);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblGroupPolicySettings} : {PolicyManager.Policy.OfflineMode,10}"), ProfilerLevel.Configuration);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblDataSourceSettings} : {DataSourceSettings?.OfflineMode?.ToString() ?? string.Empty,10}"), ProfilerLevel.Configuration);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblUserSettings} : {SecurityManager.CustomSecurity.OfflineMode,10}"), ProfilerLevel.Configuration);

            // When offline mode is ExplicitlyRequested or Disabled, the session caching type is
            // shown. Any other offline mode is shown by its own text.
            var sessionCching = DataSource.OfflineMode == OfflineMode.ExplicitlyRequested || DataSource.OfflineMode == OfflineMode.Disabled ? DataSource.SessionCachingType.GetEnumText() : DataSource.OfflineMode.GetEnumText();
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblDataSourceConfig} : {sessionCching,10}"), ProfilerLevel.Configuration);

            // A null repository counts as allowing offline.
            sessionCching = (DataSource.Repository == null || DataSource.Repository.IsAllowedOffline) ? Properties.UIResources.lblAllowOffline : Properties.BusinessResources.OfflineMode_Disabled;
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"> {Properties.UIResources.lblRepository} : {sessionCching,10}"), ProfilerLevel.Configuration);
        }

        private static void LoadConnectionsLogDebug(BaseConnectionDataSource dataSource)
        {
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Offline Mode : {OfflineManager.OfflineMode}"), ProfilerLevel.Configuration);
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Caching Type : {dataSource.SessionCachingType}"), ProfilerLevel.Configuration);
            LogConnectionCacheInfo(dataSource);
        }

        /// <summary>
        /// For a non-null data source, the settings are fetched, saved to the offline store, and
        /// then checked against policies. A policy rejection aborts with
        /// UserCancelConnectionException.
        /// </summary>
        private static void LoadDataSourceSettingsFromDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                DataSourceSettings = null;
            }
            else
            {
                using (DebugStopwatchManager.Create($"{nameof(BaseConnectionDataSource.GetDataSourceSettings)}", true, ProfilerLevel.All))
                {
                    DataSourceSettings = dataSource.GetDataSourceSettings();
                }
                OfflineManager.Save(dataSource);

                if (!DataSourceManager.ApplyPolicies(DataSourceSettings))
                {
                    throw new UserCancelConnectionException();
                }
            }
        }
    }
}

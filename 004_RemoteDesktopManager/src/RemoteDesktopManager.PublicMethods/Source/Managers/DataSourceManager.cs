/*
 * Tracks which connection data source is active and applies that source's settings and policies to
 * local options and the UI. Reads of the active source, its settings and the source list go to
 * ConnectionManager and OptionManager. Its own static state is three things: a list of per-source
 * session states, a list of PowerShell credentials, and a tick counter that paces DataSource.Tick.
 * Loading happens in a set order: MigrateDataSources repairs the loaded list, then ApplyPolicies
 * and the Process* methods act on the downloaded DataSourceSettings. Password and sensitive-value
 * resolution goes to the private vault when it is current and to the shared source otherwise.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Resources;
    using Daldevel.Utils;

    /// <summary>
    /// Manage the selected datasource.
    /// </summary>
    public static class DataSourceManager
    {
		/// <summary>
		/// Counts calls to Tick since the last datasource tick or datasource change; it stays in
		/// the range 0 to 30 between calls.
		/// </summary>
		private static int tickCount = 0;

        /// <summary>
        /// PowerShell credentials keyed by DataSourceId; duplicates are allowed, since adding does
        /// not check for an existing entry.
        /// </summary>
        private static readonly List<DataSourcePowerShellCredentials> powerShellCredentials = new List<DataSourcePowerShellCredentials>();

        /// <summary>
        /// Session states, kept to at most one entry per id by AddSessionState.
        /// </summary>
        private static readonly List<DataSourceSessionState> states = new List<DataSourceSessionState>();

        /// <summary>
        /// Datasource changed
        /// </summary>
        public static event EventHandler DataSourceChanged;

        /// <summary>
        /// Gets a value indicating whether data source settings history is allowed
        /// </summary>
        public static bool AllowDataSourceSettingsHistory
        {
            get
            {
                // DataSource must be non-null here, because it is dereferenced without a check.
                if (DataSourceManager.DataSource.DataSourceType == DataSourceType.Dropbox)
                {
                    return true;
                }

                // The cast is valid because the type check runs first and && short-circuits.
                if (DataSourceManager.DataSource.DataSourceType == DataSourceType.SqlServer && ((SQLServerConnectionDataSource)DataSourceManager.DataSource).AllowBetaDatabaseUpgrade)
                {
                    return true;
                }

                return false;
            }
        }

        public static bool MergeCredentials
        {
            get
            {
                // An enterprise source can force merging through its settings; otherwise the local
                // option or the policy decides, and that also covers the case where no source is
                // selected.
                if (DataSource != null)
                {
                    if (DataSource.IsEnterpriseDataSource && DataSourceSettings.LoadCredentialsInSessions && DataSource.Security.IsSupported)
                    {
                        return true;
                    }
                }

                return OptionManager.Options.LoadCredentialsInSessions || PolicyManager.Policy.EnableMergeCredentialListWithSessions;
            }
        }

        public static bool MergeSessionTools
        {
            get
            {
                if (DataSource != null)
                {
                    if (DataSource.IsEnterpriseDataSource && DataSourceSettings.LoadSessionToolInSessions)
                    {
                        return true;
                    }
                }

                return OptionManager.Options.LoadSessionToolInSessions || PolicyManager.Policy.EnableMergeSessionToolListWithSessions;
            }
        }

        /// <summary>
        /// Gets the current session state based on the DataSourceId.
        /// </summary>
        public static DataSourceSessionState CurrentSessionState
        {
            get
            {
                // A state is created and stored on first access, so this never returns null; it
                // needs a selected DataSource, because a null id fails when FindSessionState
                // upper-cases it.
                var state = FindSessionState(DataSourceManager.DataSourceID);
                if (state == null)
                {
                    var newState = new DataSourceSessionState(DataSourceManager.DataSourceID);
                    AddSessionState(newState);
                    return newState;
                }

                return state;
            }
        }

        /// <summary>
        /// Gets or sets the datasource.
        /// </summary>
        public static BaseConnectionDataSource DataSource
        {
            get
            {
                return ConnectionManager.DataSource;
            }

            set
            {
                ConnectionManager.DataSource = value;
            }
        }

        /// <summary>
        /// Gets the datasource ID.
        /// </summary>
        public static string DataSourceID
        {
            get
            {
                if (DataSource == null)
                {
                    return null;
                }

                // Guid.ToString() gives the lowercase hyphenated form, and string lookups
                // elsewhere compare against that form.
                return DataSource.ID.ToString();
            }
        }

        /// <summary>
        /// Gets the datasource list.
        /// </summary>
        public static BaseConnectionDataSource[] DataSources
        {
            get
            {
                return OptionManager.Options.DataSources;
            }
        }

        /// <summary>
        /// Gets the datasource settings.
        /// </summary>
        public static DataSourceSettings DataSourceSettings
        {
            get
            {
                return ConnectionManager.DataSourceSettings;
            }
        }

        /// <summary>
        /// Gets the current data version for real time evolution.
        /// </summary>
        public static int DataVersion
        {
            get
            {
                // Returns 0 when there is no root connection.
                return RootConnectionManager.HasRootConnection ? RootConnectionManager.RootConnection.Root.DataVersion : 0;
            }
        }

        /// <summary>
        /// Gets the i ddb.
        /// </summary>
        public static string DBID
        {
            get
            {
                if (DataSource == null)
                {
                    return null;
                }
                
                // Falls back to the source's own ID when no database ID is stored, so a source
                // that has a DataSource always yields a non-empty value.
                return String.IsNullOrEmpty(DataSource.DBID) ? DataSource.ID.ToString() : DataSource.DBID;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data source changed is disable
        /// </summary>
        public static bool DisableDataSourceChanged { get; set; }

        /// <summary>
        /// Gets a value indicating whether the datasource session is local or in a remote datasource.
        /// </summary>
        public static bool IsAdvancedDataSource
        {
            get
            {
                if (DataSource == null)
                {
                    return false;
                }

                return DataSource.IsAdvancedDataSource;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is database upgrade required
        /// </summary>
        public static bool IsDatabaseUpgradeRequired
        {
            get
            {
                // The null-conditional chain reports false when there is no source or no upgrader.
                return DataSource?.Upgrader?.IsUpgradeRequired ?? false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the datasource belongs to someone else
        /// </summary>
        public static bool IsReadOnly
        {
            get
            {
                if (DataSource == null)
                {
                    return false;
                }

                return DataSource.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the datasource is loaded
        /// </summary>
        public static bool IsReady
        {
            get
            {
                return ConnectionManager.IsReady;
            }
        }

        public static bool IsReadyOrOffline
        {
            get
            {
                return IsReady || OfflineManager.IsOffline;
            }
        }

        /// <summary>
        /// Gets the user settings for the current connection datasource.
        /// </summary>
        public static DataSourceUserSettings UserSettings
        {
            get
            {
                // With security support, the user settings of a custom security provider take
                // priority over the ones stored on the source; DataSource must be non-null.
                if (DataSource.Security.IsSupported)
                {
                    return SecurityManager.CustomSecurity != null ? SecurityManager.CustomSecurity.UserSettings : DataSource.UserSettings;
                }

                return DataSource.UserSettings;
            }
        }

        public static void AddPowerShellCredentials(DataSourcePowerShellCredentials credentials)
        {
            if (credentials == null)
            {
                return;
            }

            // No duplicate check is made, so the same credentials can be added more than once;
            // RemovePowerShellCredentials removes one entry per call.
            powerShellCredentials.Add(credentials);
        }

        public static void AddSessionState(DataSourceSessionState state)
        {
            if (state == null)
            {
                return;
            }

            // When an entry with the same id exists, the list keeps that instance and it is passed
            // to MapObjectUtils.Map together with the new state, so no second entry is added.
            var currentState = FindSessionState(state.DataSourceId);
            if (currentState == null)
            {
                states.Add(state);
            }
            else
            {
                MapObjectUtils.Map(state, currentState);
            }
        }

        /// <summary>
        /// Apply policies in loaded from a datasource
        /// Return false if error. User will be promted to login again if error.
        /// </summary>
        /// <param name="dataSourceSettings">The data source settings.</param>
        public static bool ApplyPolicies(DataSourceSettings dataSourceSettings)
        {
            if (dataSourceSettings == null || DataSource == null)
            {
                // No settings or no source means nothing to enforce, which counts as success, not
                // as a failure that forces a new login.
                return true;
            }

            // DBID is not dependent by the user. It cannot be ''. if so we reset it the correct databaseID.
            if (!String.IsNullOrEmpty(dataSourceSettings.DBID))
            {
                // An empty DBID in the settings is ignored, so the DBID already on the source is
                // kept.
                DataSource.DBID = dataSourceSettings.DBID;
            }
            // DisableDatasourcePassword must be the first policy processed itis used if the datasource is Local Password based
            if (dataSourceSettings.DisableDataSourcePassword)
            {
                DataSource.DisableDataSourcePassword();
            }

            if (dataSourceSettings.ForceApplicationPasswordWindows && !LockManager.CanLockWithApplicationPassword)
            {
                LockManager.SaveApplicationLogon("[INTEGRATED]", 1000);
            }

            if (dataSourceSettings.HideRegistration)
            {
                OptionManager.Options.UseDefaultRegistration = false;
            }

            // Fails when the server cannot enforce two-factor, the settings require it and the
            // user has not set it up locally; returning false makes the user log in again.
            if (!DataSource.Security.IsTwoFactorServerSideSupported && dataSourceSettings.ForceDataSourceTwoFactor && !DataSource.HasTwoFactorConfigured)
            {
                UIService.ShowErrorMessage(MsgResources.NeedConfigureTwoFactorForDataSource, false);
                return false;
            }

            if (dataSourceSettings.ForceApplicationGoogleAuthentification && string.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey))
            {
                // Cancelling the prompt, or failing to finish the authenticator setup, both return
                // false; the key is stored only after a successful setup.
                if (UIService.ShowQuestionMessage(MsgResources.YouNeedToHaveAGoogleAuthenticatorAccountToLogonDoYouWantToConfigureIt, UIResources.butConfigure, UIResources.butCancel) == System.Windows.Forms.DialogResult.Cancel)
                {
                    return false;
                }

                var info = new TwoFactorInfo();
                if (!UIService.ConfigureGoogleAuthenticator(info, false))
                {
                    return false;
                }

                LockService.GoogleAuthenticatorKey = info.Key;
            }

            return true;
        }

        public static bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            if (DataSource == null || dataSource == null)
            {
                return true;
            }

            // Only the currently selected source is limited by its settings; any other source, or
            // a null on either side, may save its password.
            if (dataSource.ID != DataSource.ID)
            {
                return true;
            }

            return !DataSourceSettings.DisableDataSourcePassword;
        }

        /// <summary>
        /// Create a new DataSourceSettings
        /// </summary>
        public static DataSourceSettings CreateNewDataSourceSettings()
        {
            var dataSourceSettings = new DataSourceSettings();
            InitializeDataSourceSettings(dataSourceSettings);
            return dataSourceSettings;
        }

        /// <summary>
        /// Find a datasource.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(string id)
        {
            // The match is an exact, case-sensitive comparison with the lowercase Guid text, so an
            // upper-case id finds nothing here, unlike FindDataSourceByDataSourceID.
            if (ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSources))
            {
                return null;
            }

            foreach (var dataSource in ConnectionManager.DataSources)
            {
                if (dataSource.ID.ToString() == id)
                {
                    return dataSource;
                }
            }

            return null;
        }

        /// <summary>
        /// Find a datasource.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(Guid id)
        {
            if (ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSources))
            {
                return null;
            }

            foreach (var dataSource in ConnectionManager.DataSources)
            {
                if (dataSource.ID == id)
                {
                    return dataSource;
                }
            }

            return null;
        }

        /// <summary>
        /// Will search based on the datasource ID and return the top data source based on what he can find.
        /// </summary>
        /// <param name="dataSourceID">Data source ID</param>
        /// <returns>BaseConnectionDataSource</returns>
        public static BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            if (string.IsNullOrEmpty(dataSourceID))
            {
                return null;
            }

            // Searches OptionManager.Options.DataSourceList, not ConnectionManager.DataSources,
            // and ignores case.
            foreach (var item in OptionManager.Options.DataSourceList)
            {
                if (string.Equals(item.ID.ToString(), dataSourceID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Will search based on the datasource database ID and return the top data source based on what he can find.
        /// Note : look by providing a dbID but the ID could have been returned.
        /// </summary>
        /// <param name="dbid">DbID</param>
        /// <returns>BaseConnectionDataSource</returns>
        public static BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            if (string.IsNullOrEmpty(dbid))
            {
                return null;
            }

            // For each item the DBID is tested before the ID, and the first item matching either
            // one wins, so list order decides between a DBID match and a later ID match.
            foreach (var item in OptionManager.Options.DataSourceList)
            {
                if (string.Equals(item.DBID, dbid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
                if (string.Equals(item.ID.ToString(), dbid, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// This function return the dataSourceId search but it could be a dbid
        /// </summary>
        public static string FindDataSourceIDByDBID(string dbid)
        {
            var dataSource = DataSourceManager.FindDataSourceByDBID(dbid);
            // When nothing matches, the input comes back unchanged (null and empty included), so
            // callers get either a resolved ID or what they passed in.
            return dataSource?.ID.ToString() ?? dbid;
        }

        /// <summary>
        /// Looks for powerShellCredentials
        /// </summary>
        public static DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            // Returns the first match by exact string equality, or null.
            return powerShellCredentials.Find(credentials => credentials.DataSourceId == dataSourceId);
        }

        /// <summary>
        /// Gets current datasource, whether its private or not
        /// </summary>
        /// <returns></returns>
        public static BaseConnectionDataSource GetCurrentDataSource()
        {
            // Every Resolve* method below sends its call to whichever source this returns.
            return PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.PrivateDataSource : DataSource;
        }

        /// <summary>
        /// Return the Default Datasource.
        /// </summary>
        /// <returns>
        /// A datasource.
        /// </returns>
        public static BaseConnectionDataSource GetDefaultDataSource()
        {
            if (ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSources))
            {
                return null;
            }

            foreach (var ds in ConnectionManager.DataSources)
            {
                if (ds.IsDefault)
                {
                    return ds;
                }
            }

            // When no source is marked default, the first source in the list is returned.
            return ConnectionManager.DataSources[0];
        }

        /// <summary>
        /// Check fi a data source is online.
        /// </summary>
        public static bool IsDataSourceOnline(BaseConnectionDataSource newDataSource)
        {
            using (DebugStopwatchManager.Create("IsDataSourceOnline"))
            {
                // A source that does not support ping is always reported online; newDataSource
                // must not be null.
                if (newDataSource.SupportPingOnline && !newDataSource.PingOnline())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Runs after datasource settings are load. Check if anything breaks dependencies with other connections.  
        /// </summary>
        /// <param name="dataSources">The list of available datasources.</param>
        public static void MigrateDataSources(SortableBindingList<BaseConnectionDataSource> dataSources)
        {
            if (dataSources == null || dataSources.Count == 0)
            {
                return;
            }

            // Fixup for IDs being the same in some conditions
            FixupDataSourceID(dataSources);

            foreach (var dataSource in dataSources)
            {
                // Ensure there's a backup data source type specified
                if (!String.IsNullOrEmpty(dataSource.OnlineBackupDataSourceName) && dataSource.BackupConnectionType == BackupConnectionType.None)
                {
                    // A backup name with type None takes its type from the online backup
                    // descriptor.
                    dataSource.BackupConnectionType = BackupManager.OnlineBackupDescriptor.BackupConnectionType;
                }

                // Clears out usernames and passwords in RDMSConnectionDataSource when password and username prompts are enabled
                switch (dataSource)
                {
                    case RDMSConnectionDataSource source:

                        RDMSConnectionDataSource rdms = source;

                        // Stored credentials are cleared when the user will be prompted for them
                        // anyway.
                        if (rdms.PromptForPassword)
                        {
                            rdms.Password = string.Empty;
                        }

                        if (rdms.PromptForUserName)
                        {
                            rdms.UserName = string.Empty;
                        }

                        break;
                    case RDMOConnectionDataSource rdmo:

                        // Fix for RDO no path
                        if (rdmo.PrivateVaultConnectionType == PrivateVaultConnectionType.ConnectionFileName && string.IsNullOrEmpty(rdmo.PrivateVaultFileName))
                        {
                            // A private vault configured to use the connection file name, but with
                            // no file name set, copies the source's FileName;
                            // StringUtils.NullToEmpty turns a null FileName into an empty string.
                            rdmo.PrivateVaultFileName = StringUtils.NullToEmpty(rdmo.FileName);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        public static void ProcesDataSourceSettingsPolicies()
        {
            // Check DataSource policies to know if we need to change then override user perferences
            var save = false;
            // Settings can only switch these options toward restriction; nothing here turns them
            // back on.
            if (DataSourceSettings.DisableAutoUpdate && OptionManager.Options.CheckForUpdateAtStartup)
            {
                OptionManager.Options.CheckForUpdateAtStartup = false;
                OptionManager.Options.DisableAutoUpdate = true;
                save = true;
            }

            if (DataSourceSettings.DisableStackTrace && !OptionManager.Options.DisableStackTrace)
            {
                OptionManager.Options.DisableStackTrace = true;
                save = true;
            }

            // Options are saved only when at least one value changed.
            if (save)
            {
                OptionManager.SaveOptions(false);
            }
        }

        public static string ProcessDataSourceSettingSerial()
        {
            var settings = DataSourceSettings;
            // A null DataSourceSettings is handled by the null-conditional and gives null.
            var dataSourceSerial = settings?.Serial;
            if (string.IsNullOrEmpty(dataSourceSerial))
            {
                return null;
            }

            // Returns null for an empty serial, an expired serial, or a serial already among the
            // licenses; it returns the serial only when a new license was saved and logged.
            if (RegistrationManager.IsExpired(dataSourceSerial))
            {
                return null;
            }

            if (settings.Licenses.Any(l => l.Serial == dataSourceSerial))
            {
                return null;
            }

            var lic = new DataSourceLicense(dataSourceSerial);
            SecurityManager.SaveLicense(lic);
            LogManager.LogLicenseAdded(lic);

            return dataSourceSerial;
        }

        public static void ProcessDataSourceSystemMessage(DataSourceSettings dataSourceSettings, BaseConnectionDataSource connectionDataSource)
        {
            // An empty message clears any 'do not show again' entry for this DBID, so a later new
            // message is shown.
            if (string.IsNullOrEmpty(DataSourceSettings.SystemMessage))
            {
                RemoveIgnoreSystemMessage(dataSourceSettings.DBID);
                return;
            }

            // The same text as the last one shown for this connection is not shown again.
            if (DataSourceSettings.SystemMessage == connectionDataSource.LastSystemMessage)
            {
                return;
            }

            // PowerShell sessions have no UI, so the message is skipped.
            if (PowerShellManager.IsPowerShell)
            {
                return;
            }

            // Ignore entries store a SHA hash of the text, so a changed message is shown again
            // even after the user ticked 'do not show again'.
            var messageHash = EncryptionUtils.CreateSHAHash(dataSourceSettings.SystemMessage);
            var ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dataSourceSettings, dataSourceSettings.DBID, true);
            if (ignoredSystemMessageInfo != null && ignoredSystemMessageInfo.Message == messageHash)
            {
                return;
            }

            ThreadManager.Invoke(
                () =>
                {
                    if (UIService.ShowSystemMessage(DataSourceSettings.SystemMessage).DontShowMessageAgain)
                    {
                        // Passing false creates and stores an entry when none exists, so the hash
                        // always has somewhere to go.
                        ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dataSourceSettings, dataSourceSettings.DBID, false);
                        ignoredSystemMessageInfo.Message = messageHash;
                    }
                },
                false,
                false);

            // Recorded whatever the user chose, so the check above skips this text from now on.
            connectionDataSource.LastSystemMessage = DataSourceSettings.SystemMessage;

            if (string.IsNullOrEmpty(DataSourceSettings.SystemMessage))
            {
                connectionDataSource.LastSystemMessage = string.Empty;
            }
        }

        /// <summary>
        /// Remove DataSourcePowerShellCredentials
        /// </summary>
        public static void RemovePowerShellCredentials(string dataSourceId)
        {
            var credentials = FindPowerShellCredentials(dataSourceId);
            if (credentials == null)
            {
                return;
            }

            powerShellCredentials.Remove(credentials);
        }

        public static void RemoveSessionState(string dataSourceId)
        {
            var state = FindSessionState(dataSourceId);
            if (state == null)
            {
                return;
            }

            states.Remove(state);
        }

        /// <summary>
        /// Replace passwords
        /// </summary>
        public static void ResolvePasswords(Connection connection)
        {
            // GetCurrentDataSource() must not return null, since its result is used directly.
            GetCurrentDataSource().ResolvePasswords(connection);
        }

        /// <summary>
        /// Replace passwords
        /// </summary>
        public static void ResolvePasswords(Connection connection, AttachmentItem attachment)
        {
            GetCurrentDataSource().ResolvePasswords(connection, attachment);
        }

        /// <summary>
        /// Returns the decryted password of the connection
        /// </summary>
        public static string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            // passwordHistory must be non-null; its ToString() value is what gets resolved.
            return GetCurrentDataSource().ResolveSensitiveOrPassword(connection, passwordHistory.ToString());
        }

        /// <summary>
        /// Returns the decryted password of the connection
        /// </summary>
        public static string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return GetCurrentDataSource().ResolveSensitiveOrPassword(connection, value);
        }

        /// <summary>
        /// Replace passwords
        /// </summary>
        public static void ResolveSensitives(Connection connection)
        {
            GetCurrentDataSource().ResolveSensitives(connection);
        }

        /// <summary>
        /// Saves the datasource settings.
        /// </summary>
        public static void SaveDataSourceSettings(BaseConnectionDataSource dataSource, DataSourceSettings newDataSourceSettings)
        {
            // ConnectionManager refreshes afterward so DataSourceSettings reflects what was just
            // saved.
            dataSource.SaveDataSourceSettings(newDataSourceSettings);
            ConnectionManager.RefreshDataSourceSettings();
        }

        /// <summary>
        /// Saves the user settings.
        /// </summary>
        public static void SaveUserSettings()
        {
            if (DataSource.Security.IsSupported && SecurityManager.CustomSecurity != null)
            {
                // The user settings are serialized to XML on the custom security before they are
                // saved, and the offline copy is updated afterward; without custom security they
                // live in the local options instead.
                SecurityManager.CustomSecurity.UserSettingsValue = SecurityManager.CustomSecurity.UserSettings.ToXml();
                DataSource.Security.SaveUserSettings();
                OfflineManager.Save(DataSource);
            }
            else
            {
                OptionManager.SaveOptions(true);
            }
        }

        /// <summary>
        /// Select datasource using data source selector form
        /// </summary>
        public static void SelectDataSource()
        {
            var dataSource = UIService.SelectDataSource();
            if (dataSource != null)
            {
                // The main form is refreshed only here; the Guid overload below changes the source
                // without touching the UI.
                ConnectionManager.DataSource = dataSource;
                UIService.FrmMain.RefreshDataSources();
            }
        }

        /// <summary>
        /// Select the datasource by DataSourceID
        /// No interface
        /// </summary>
        /// <param name="dataSourceID"></param>
        /// <returns></returns>
        public static bool SelectDataSource(Guid dataSourceID)
        {
            foreach (var ds in DataSources)
            {
                if (ds.ID == dataSourceID)
                {
                    ConnectionManager.DataSource = ds;
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Called each tick. Every 31st tick the current datasource is ticked.
		/// </summary>
		public static void Tick()
		{
			tickCount++;

			// Starting from 0, the 31st call pushes the count to 31, so DataSource.Tick runs and
			// the count goes back to 0.
			if (tickCount > 30)
			{
				tickCount = 0;

				if (DataSource != null)
				{
					DataSource.Tick();
				}
			}
		}

        /// <summary>
        /// Upgrade the database if an upgrade is needed.
        /// </summary>
        /// <returns>True is upgrade was successful or not needed.</returns>
        public static bool UpgradeDatabase()
        {
            if (!IsDatabaseUpgradeRequired)
            {
                return true;
            }

            // A null DataSource ends in the early return above, because IsDatabaseUpgradeRequired
            // is then false.
            return DataSource.Upgrader.Upgrade(false, null);
        }

        internal static void InvokeDataSourceChanged(BaseConnectionDataSource datasourceChanged, EventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate.
            var handler = DataSourceChanged;
            if (handler != null)
            {
                handler(datasourceChanged, e);
            }

            // Resetting the counter makes a newly selected source wait a full 31 Tick calls before
            // it is ticked.
            tickCount = 0;
        }

        private static IgnoredSystemMessageInfo FindIgnoredSystemMessageInfo(DataSourceSettings dataSourceSettings, string dbID, bool allowEmpty)
        {
            foreach (var ignoredSystemMessage in OptionManager.OptionExtension.IgnoredSystemMessageList)
            {
                // An entry matches only when its DBID equals both dataSourceSettings.DBID and
                // dbID.
                if (ignoredSystemMessage.DBID != dataSourceSettings.DBID)
                {
                    continue;
                }

                if (ignoredSystemMessage.DBID == dbID)
                {
                    return ignoredSystemMessage;
                }
            }

            // With allowEmpty true a miss returns null; with false a new entry for dbID is
            // appended to the option list and returned.
            if (allowEmpty)
            {
                return null;
            }

            var newIgnoredSystemMessageInfo = new IgnoredSystemMessageInfo(dbID);
            OptionManager.OptionExtension.IgnoredSystemMessageList.Add(newIgnoredSystemMessageInfo);

            return newIgnoredSystemMessageInfo;
        }

        private static DataSourceSessionState FindSessionState(string dataSourceId)
        {
            // dataSourceId must not be null; it is upper-cased before an exact comparison with the
            // stored ids.
            dataSourceId = dataSourceId.ToUpperInvariant();
            return states.Find(state => state.DataSourceId == dataSourceId);
        }

        private static void FixupDataSourceID(SortableBindingList<BaseConnectionDataSource> dataSources)
        {
            var guidList = new List<string>();
            bool hasDup = false;

            foreach (var datasource in dataSources)
            {
                var source = datasource;
                // One repeated ID is enough to end the scan; for example, IDs A, B, A stop at the
                // third entry.
                if (guidList.Exists(s => s == source.ID.ToString()))
                {
                    hasDup = true;
                    break;
                }

                guidList.Add(source.ID.ToString());
            }

            if (hasDup)
            {
                LogManager.LogInfo("Data source guid duplicate, modifying the id");
                // Every source gets a new GUID, not just the duplicates, so in the A, B, A example
                // all three IDs change.
                foreach (var dataSource in dataSources)
                {
                    dataSource.ID = Guid.NewGuid();
                }
            }
        }

        private static void InitializeDataSourceSettings(DataSourceSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            settings.SecurityProviderName = DefaultSecurityProvider.ProviderName;
            // New settings get a fresh upper-case GUID as their database ID.
            settings.DBID = Guid.NewGuid().ToString().ToUpperInvariant();
        }

        private static void RemoveIgnoreSystemMessage(string dbID)
        {
            // The lookup is keyed on the current DataSourceSettings property together with dbID.
            var ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(DataSourceSettings, dbID, true);
            if (ignoredSystemMessageInfo == null)
            {
                return;
            }

            OptionManager.OptionExtension.IgnoredSystemMessageList.Remove(ignoredSystemMessageInfo);
        }
    }
}

/*
 * Exposes the data-source layer to the rest of the program as an IDataSourceService, forwarding
 * almost every member to the static DataSourceManager. As a result, the event, the current data
 * source, the settings and the session state all live on the manager and are shared with any other
 * code that uses it directly. The only members with their own logic are ServiceName and
 * CreatePrivateVaultXmlDataSource. CreatePrivateVaultXmlDataSource builds a new private vault data
 * source from the manager's current data source.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    #region

    using System;

    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;

    #endregion

    public class DataSourceService : IDataSourceService
    {
        #region Properties

        /// <summary>
        /// The add and remove accessors attach the handler straight to the manager's event, so the
        /// service keeps no list of its own. To unsubscribe, pass the same delegate instance that
        /// was added, either here or on the manager.
        /// </summary>
        public event EventHandler DataSourceChanged
        {
            add => DataSourceManager.DataSourceChanged += value;
            remove => DataSourceManager.DataSourceChanged -= value;
        }

        public bool AllowDataSourceSettingsHistory => DataSourceManager.AllowDataSourceSettingsHistory;

        public DataSourceSessionState CurrentSessionState => DataSourceManager.CurrentSessionState;
        
        public string DBID => DataSourceManager.DBID;

        /// <summary>
        /// Reading and writing both go to DataSourceManager.DataSource. A value assigned here
        /// replaces the data source that every other reader of the manager sees, including
        /// CreatePrivateVaultXmlDataSource.
        /// </summary>
        public BaseConnectionDataSource DataSource
        {
            get => DataSourceManager.DataSource;
            set => DataSourceManager.DataSource = value;
        }

        public BaseConnectionDataSource[] DataSources => DataSourceManager.DataSources;
        
        public string DataSourceID => DataSourceManager.DataSourceID;
        
        public DataSourceSettings DataSourceSettings => DataSourceManager.DataSourceSettings;

        /// <summary>
        /// This flag is stored on the manager, not in the service, so a value set here stays in
        /// effect for all callers until someone sets it back.
        /// </summary>
        public bool DisableDataSourceChanged
        {
            get => DataSourceManager.DisableDataSourceChanged;
            set => DataSourceManager.DisableDataSourceChanged = value;
        }

        public bool IsAdvancedDataSource => DataSourceManager.IsAdvancedDataSource;

        public bool IsReadOnly => DataSourceManager.IsReadOnly;

        public bool IsReady => DataSourceManager.IsReady;

        public bool IsReadyOrOffline => DataSourceManager.IsReadyOrOffline;

        public bool MergeCredentials => DataSourceManager.MergeCredentials;

        /// <summary>
        /// This is a fixed literal and does not depend on the manager.
        /// </summary>
        public string ServiceName => "DataSourceService";

        public DataSourceUserSettings UserSettings => DataSourceManager.UserSettings;

        #endregion

        #region Methods

        public void AddSessionState (DataSourceSessionState state)
        {
            DataSourceManager.AddSessionState(state);
        }

        public bool ApplyPolicies (DataSourceSettings dataSourceSettings)
        {
            return DataSourceManager.ApplyPolicies(dataSourceSettings);
        }

        public bool CanSaveDataSourcePassword (BaseConnectionDataSource dataSource)
        {
            return DataSourceManager.CanSaveDataSourcePassword(dataSource);
        }

        public DataSourceSettings CreateNewDataSourceSettings ()
        {
            return DataSourceManager.CreateNewDataSourceSettings();
        }

        /// <summary>
        /// Chooses a result from the current data source's PrivateVaultConnectionType. Disabled
        /// gives null, DaldevelOnlineDrive gives a drive data source, and any other value gives an
        /// XML data source. Each call builds a new object. A current DataSourceManager.DataSource
        /// must be set, because its properties are read before the switch.
        /// </summary>
        public BaseConnectionDataSource CreatePrivateVaultXmlDataSource ()
        {
            switch (DataSourceManager.DataSource.PrivateVaultConnectionType)
            {
                // Callers must handle a null return, which means there is no private vault.
                case PrivateVaultConnectionType.Disabled:
                    return null;

                case PrivateVaultConnectionType.DaldevelOnlineDrive:
                    {
                        // Copies the current source's ID, prompt flag and master key password, and
                        // forces PrivateVaultMode on.
                        var dataSource = new PrivateVaultDaldevelOnlineDriveConnectionDataSource { ID = DataSourceManager.DataSource.ID, PrivateVaultMode = true, PromptForMasterKeyPassword = DataSourceManager.DataSource.PrivateVaultPromptForMasterKeyPassword, MasterKeyPassword = DataSourceManager.DataSource.PrivateVaultMasterKeyPassword};
                        // When the current source is an RDMO connection, the file name can fall
                        // back to that source's FileName and the user name is taken from it.
                        if (DataSourceManager.DataSource is RDMOConnectionDataSource RDMODataSource)
                        {
                            dataSource.FileName = DataSourceManager.DataSource.PrivateVaultFileName;

                            // When in Private Vault mode, we do not use the default main RDMO account
                            if (string.IsNullOrEmpty(dataSource.FileName))
                                dataSource.FileName = RDMODataSource.FileName;

                            // Turning off the default credentials makes the connection use the
                            // UserName copied on the next line.
                            dataSource.UseDefaultDaldevelOnlineCredentials = false;
                            dataSource.UserName = RDMODataSource.UserName;
                        }
                        else
                        {
                            // On this path there is no fallback, so an empty PrivateVaultFileName
                            // stays empty. The user name comes from the global options, not from
                            // the data source.
                            dataSource.FileName = DataSourceManager.DataSource.PrivateVaultFileName;
                            dataSource.UserName = OptionManager.Options.RDMOUserName;
                        }
                        return dataSource;
                    }

                default:
                    // This path uses PersonalDataSourceID, not the ID that the drive path copies.
                    // The new object's other properties are not set here.
                    return new PrivateVaultXmlConnectionDataSource {ID = DataSourceManager.DataSource.PersonalDataSourceID};
            }
        }

        public BaseConnectionDataSource FindDataSource (Guid id)
        {
            return DataSourceManager.FindDataSource(id);
        }

        public BaseConnectionDataSource FindDataSourceByDBID (string dbid)
        {
            return DataSourceManager.FindDataSourceByDBID(dbid);
        }

        public string FindDataSourceIDByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceIDByDBID(dbid);
        }

        public DataSourcePowerShellCredentials FindPowerShellCredentials (string dataSourceId)
        {
            return DataSourceManager.FindPowerShellCredentials(dataSourceId);
        }

        public BaseConnectionDataSource GetCurrentDataSource ()
        {
            return DataSourceManager.GetCurrentDataSource();
        }

        public bool IsDataSourceOnline (BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.IsDataSourceOnline(newDataSource);
        }

        public string ProcessDataSourceSettingSerial()
        {
            return DataSourceManager.ProcessDataSourceSettingSerial();
        }

        public void RemoveSessionState (string dataSourceId)
        {
            DataSourceManager.RemoveSessionState(dataSourceId);
        }

        public void SaveUserSettings ()
        {
            DataSourceManager.SaveUserSettings();
        }

        public void SelectDataSource ()
        {
            DataSourceManager.SelectDataSource();
        }

        public void Tick()
        {
            DataSourceManager.Tick();
        }

        #endregion
    }
}

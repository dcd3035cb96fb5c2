/*
 * Exposes the current data source, its state and settings, and lookups over all data sources. Each
 * member forwards to the registered IDataSourceService, resolved on each access. DataSource is the
 * only settable property; the others only read.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IDataSourceService (see ServiceContainer).
    public static class DataSourceService
    {
        public static IDataSourceService Instance => ServiceContainer.Resolve<IDataSourceService>();

        public static DataSourceSessionState CurrentSessionState
        {
            get => Instance.CurrentSessionState;
        }

        public static string DBID
        {
            get => Instance.DBID;
        }

        /// <summary>
        /// Setting goes straight to the service, and a later read returns whatever the service then
        /// holds.
        /// </summary>
        public static BaseConnectionDataSource DataSource
        {
            get => Instance.DataSource;
            set => Instance.DataSource = value;
        }

        public static BaseConnectionDataSource[] DataSources
        {
            get => Instance.DataSources;
        }

        public static string DataSourceID
        {
            get => Instance.DataSourceID;
        }

        public static DataSourceSettings DataSourceSettings
        {
            get => Instance.DataSourceSettings;
        }

        public static bool IsAdvancedDataSource
        {
            get => Instance.IsAdvancedDataSource;
        }

        public static bool IsReadOnly
        {
            get => Instance.IsReadOnly;
        }

        public static bool IsReady
        {
            get => Instance.IsReady;
        }

        /// <summary>
        /// IsReady and IsReadyOrOffline are two separate flags from the service; this facade does
        /// not derive one from the other.
        /// </summary>
        public static bool IsReadyOrOffline
        {
            get => Instance.IsReadyOrOffline;
        }

        public static DataSourceUserSettings UserSettings
        {
            get => Instance.UserSettings;
        }

        public static BaseConnectionDataSource CreatePrivateVaultXmlDataSource() => Instance.CreatePrivateVaultXmlDataSource();

        /// <summary>
        /// The two lookups use different keys: FindDataSource takes the Guid id, while
        /// FindDataSourceIDByDBID maps a DBID string to a data source ID string.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(Guid id) => Instance.FindDataSource(id);

        public static string FindDataSourceIDByDBID(string dbid) => Instance.FindDataSourceIDByDBID(dbid);

        public static BaseConnectionDataSource GetCurrentDataSource() => Instance.GetCurrentDataSource();

        public static bool IsDataSourceOnline(BaseConnectionDataSource newDataSource) => Instance.IsDataSourceOnline(newDataSource);

        public static void SaveUserSettings() => Instance.SaveUserSettings();
    }
}

/*
 * Declares the contract for the program's data-source state: session state, identifiers, settings
 * and readiness flags as read-only properties. It adds lookups by Guid and by a DBID string,
 * creation of a private vault data source, and saving of user settings.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using System;

    public interface IDataSourceService : IService
    {
        DataSourceSessionState CurrentSessionState { get; }
        string DBID { get; }
        /// <summary>
        /// This is the only writable member. DataSources beside it is a read-only array.
        /// </summary>
        BaseConnectionDataSource DataSource { get; set; }
        BaseConnectionDataSource[] DataSources { get; }
        string DataSourceID { get; }
        DataSourceSettings DataSourceSettings { get; }
        bool IsAdvancedDataSource { get; }
        bool IsReadOnly { get; }
        bool IsReady { get; }
        bool IsReadyOrOffline { get; }
        DataSourceUserSettings UserSettings { get; }
        BaseConnectionDataSource CreatePrivateVaultXmlDataSource();
        BaseConnectionDataSource FindDataSource(Guid id);
        string FindDataSourceIDByDBID(string dbid);
        BaseConnectionDataSource GetCurrentDataSource();
        bool IsDataSourceOnline(BaseConnectionDataSource newDataSource);
        void SaveUserSettings();
    }
}

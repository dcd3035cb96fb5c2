/*
 * Exposes the manager's list of available data source types under the service name
 * "DataSourceTypeService".
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    #region

    using Daldevel.RemoteDesktopManager.Business.DataSources;

    using Managers;

    #endregion

    public class DataSourceTypeService : IDataSourceTypeService
    {
        #region Properties

        public BaseConnectionDataSource[] DataSourceTypes => DataSourceTypeManager.DataSourceTypes;

        public string ServiceName => "DataSourceTypeService";

        #endregion
    }
}

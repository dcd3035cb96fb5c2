/*
 * Reads data-source information and its security settings from two fixed routes through the shared
 * RestClient. Neither method takes an argument, so no formatting happens and the route constants
 * are sent as they are.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System.Net.Http.Headers;
using System.Net.Http;


namespace Daldevel.Hub.Interoperability.Api
{
    public class DataSourceApi
    {
        private const string RoutePrefix = "/hub/v1/data-source";
        private const string RoutePrefixSecurity = "/hub/v1/data-source/security";

        private RestClient RestClient { get; set; }

        public DataSourceApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetDataSource> GetDataSource()
        {
            return RestClient.GetInfoDataRequest<AssetDataSource>(RoutePrefix);
        }

        public InfoDataEntity<AssetDataSourceSecurity> GetDataSourceSecurity()
        {
            return RestClient.GetInfoDataRequest<AssetDataSourceSecurity>(RoutePrefixSecurity);
        }
    }
}

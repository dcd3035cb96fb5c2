/*
 * Thin wrapper over the repositories route: Get lists repository summaries and Create posts a new
 * repository, both through the injected RestClient.
 */
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    public class RepositoriesApi
    {
        /// <summary>
        /// Both calls use this route unchanged; listing and creating differ only in the request
        /// method.
        /// </summary>
        private const string RoutePrefix = "/hub/v1/repositories";

        private RestClient RestClient { get; set; }

        public RepositoriesApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoMultipleDataEntity<AssetRepositorySummary> Get()
        {
            return RestClient.GetInfoMultipleDataRequest<AssetRepositorySummary>(RoutePrefix);
        }

        public InfoDataEntity<AssetRepository> Create(AssetRepository repository)
        {
            return RestClient.PostRequest<AssetRepository, InfoDataEntity<AssetRepository>>(RoutePrefix, repository);
        }
    }
}

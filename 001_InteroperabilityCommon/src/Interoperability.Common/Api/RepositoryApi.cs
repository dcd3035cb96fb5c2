/*
 * Wraps the repository routes of the Hub REST API around a shared RestClient. Each method puts the
 * repository id into the one route template, formatted with the invariant culture, and returns the
 * result entity RestClient builds, so HTTP failures come back as a Result value rather than as an
 * exception.
 */
using System;
using System.Globalization;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    public class RepositoryApi
    {
        private const string RoutePrefix = "/hub/v1/repositories/{0}";

        private RestClient RestClient { get; set; }

        public RepositoryApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetRepository> Get(Guid repositoryID)
        {
            return RestClient.GetInfoDataRequest<AssetRepository>(string.Format(CultureInfo.InvariantCulture, RoutePrefix, repositoryID));
        }

        public InfoDataEntity<AssetRepository> Update(AssetRepository repository)
        {
            // The route takes its id from the object being sent, not from a separate argument.
            var route = string.Format(CultureInfo.InvariantCulture, RoutePrefix, repository.ID);
            return RestClient.PutRequest<AssetRepository, InfoDataEntity<AssetRepository>>(route, repository);
        }

        public DeleteInfoEntity Delete(Guid repositoryID)
        {
            return RestClient.DeleteRequest(string.Format(CultureInfo.InvariantCulture, RoutePrefix, repositoryID));
        }
    }
}

/*
 * Drives migration through two calls on the shared RestClient. The first is a PUT to the
 * is-migrating route whose body is the bare boolean flag. The second is a POST with no body to the
 * migrate-subdomain route, returning a SaveInfoEntity.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    public class MigrationApi
    {
        private const string RoutePrefix = "/hub/v1/migration";

        private RestClient RestClient { get; set; }

        public MigrationApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<bool> SetIsMigrating(bool isMigrating)
        {
            return RestClient.PutRequest<bool, InfoDataEntity<bool>>("/hub/v1/migration/is-migrating", isMigrating);
        }

        public SaveInfoEntity MigrateSubdomain()
        {
            return RestClient.PostRequest("/hub/v1/migration/migrate-subdomain");
        }
    }
}

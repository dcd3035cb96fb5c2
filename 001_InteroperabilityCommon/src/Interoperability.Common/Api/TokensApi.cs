/*
 * Signs in through the shared RestClient by posting an AssetLogin to the tokens route; on success
 * the reply's Data holds the user account and the encrypted company key, and a failure comes back
 * in its Result.
 */
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    public class TokensApi
    {
        private const string RoutePrefix = "/hub/v1/tokens";

        private RestClient RestClient { get; set; }

        public TokensApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetLoginTokens> Create(AssetLogin login)
        {
            return RestClient.PostRequest<AssetLogin, InfoDataEntity<AssetLoginTokens>>(RoutePrefix, login);
        }
    }
}

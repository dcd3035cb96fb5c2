/*
 * Reads the server information without signing in: a RestClient made here with no token context
 * sends the request to host plus "/api", after any trailing slash is trimmed.
 */
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    public static class ServerInformationApi
    {
        public static InfoDataEntity<AssetServerInformation> GetServerInformation(string host)
        {
            var restClient = new RestClient(host.TrimEnd('/') + "/api", null, null);
            return restClient.GetInfoDataRequest<AssetServerInformation>("/hub/v1/server-information");
        }
    }
}

/*
 * Root of a resource-list response, filled from the top-level "operation" key.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourcesResponse
    {

        [JsonProperty("operation")]
        public PMProResourcesOperation Operation { get; set; }
    }
}

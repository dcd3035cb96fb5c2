/*
 * Root of a resource account-list response, filled from the top-level "operation" key.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountListResponse
    {
        [JsonProperty("operation")]
        public PMProResourceAccountListOperation Operation { get; set; }
    }
}

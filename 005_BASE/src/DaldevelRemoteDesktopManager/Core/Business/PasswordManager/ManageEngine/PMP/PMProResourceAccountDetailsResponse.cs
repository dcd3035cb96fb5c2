/*
 * Root of an account-details response, filled from the top-level "operation" key.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountDetailsResponse
    {
        [JsonProperty("operation")]
        public PMProResourceAccountDetailsOperation Operation { get; set; }
    }
}

/*
 * The "operation" node of a resource account-list response; its Details is a single object holding
 * the resource fields and the account array.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountListOperation
    {

        [JsonProperty("Details")]
        public PMProResourceAccountListResponseDetail Details { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}

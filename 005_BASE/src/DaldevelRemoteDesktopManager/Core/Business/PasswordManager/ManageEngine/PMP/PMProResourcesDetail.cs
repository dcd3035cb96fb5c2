/*
 * Maps one element of the Details array in a resource-list response. NoOfAccounts is a string, so
 * a caller needing a count must parse it.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourcesDetail
    {
        [JsonProperty("NOOFACCOUNTS")]
        public string NoOfAccounts { get; set; }

        [JsonProperty("RESOURCE DESCRIPTION")]
        public string ResourceDescription { get; set; }

        [JsonProperty("RESOURCE ID")]
        public string ResourceID { get; set; }

        [JsonProperty("RESOURCE NAME")]
        public string ResourceName { get; set; }

        [JsonProperty("RESOURCE TYPE")]
        public string ResourceType { get; set; }
    }
}

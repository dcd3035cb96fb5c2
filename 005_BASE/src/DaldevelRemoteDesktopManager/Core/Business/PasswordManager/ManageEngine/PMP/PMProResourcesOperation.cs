/*
 * The "operation" node of a resource-list response: Details is an array with one entry per
 * resource, and "totalRows" is read as an int alongside the name and result.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourcesOperation
    {

        [JsonProperty("Details")]
        public PMProResourcesDetail[] Details { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }

        [JsonProperty("totalRows")]
        public int TotalRows { get; set; }
    }
}

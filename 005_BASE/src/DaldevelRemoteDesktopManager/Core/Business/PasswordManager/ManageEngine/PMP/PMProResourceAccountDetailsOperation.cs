/*
 * The "operation" node of an account-details response, pairing the operation name and result with
 * one PMProResourceAccountDetail object.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountDetailsOperation
    {

        [JsonProperty("Details")]
        public PMProResourceAccountDetail Details { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}

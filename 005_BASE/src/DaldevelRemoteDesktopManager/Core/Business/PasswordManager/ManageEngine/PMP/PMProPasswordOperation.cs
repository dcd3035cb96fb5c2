/*
 * The "operation" node of a password response: the operation name, its result, and the Details
 * object holding the password.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProPasswordOperation
    {

        [JsonProperty("Details")]
        public PMProPasswordDetail Details { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public PMProOperationResult Result { get; set; }
    }
}

/*
 * Root of a password response; the top-level "operation" key maps here.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProPasswordResponse
    {
        [JsonProperty("operation")]
        public PMProPasswordOperation Operation { get; set; }
    }
}

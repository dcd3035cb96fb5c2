/*
 * Maps the password "Details" object, which carries only the "PASSWORD" string.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProPasswordDetail
    {
        [JsonProperty("PASSWORD")]
        public string Password { get; set; }
    }
}

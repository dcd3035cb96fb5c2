/*
 * Maps one element of an "ACCOUNT LIST" array in the password-manager JSON through Newtonsoft.Json
 * attributes; IDs, status and the favourite flag all arrive as strings.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProAccount
    {

        [JsonProperty("ACCOUNT ID")]
        public string AccountID { get; set; }

        [JsonProperty("ACCOUNT NAME")]
        public string AccountName { get; set; }

        [JsonProperty("ISFAVPASS")]
        public string IsFavPass { get; set; }

        [JsonProperty("PASSWDID")]
        public string PasswordID { get; set; }

        [JsonProperty("PASSWORD STATUS")]
        public string PasswordStatus { get; set; }
    }
}

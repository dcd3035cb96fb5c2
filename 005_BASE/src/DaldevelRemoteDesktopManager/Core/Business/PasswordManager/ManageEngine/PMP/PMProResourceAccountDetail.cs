/*
 * Maps the Details object of an account-details response: description, password ID and status,
 * custom fields, and last accessed and modified times, which stay strings and are not parsed as
 * dates here.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountDetail
    {
        [JsonProperty("CUSTOM FIELD")]
        public PMProCustomField[] CustomFields { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("LAST ACCESSED TIME")]
        public string LastAccessTime { get; set; }

        [JsonProperty("LAST MODIFIED TIME")]
        public string LastModifiedTime { get; set; }

        [JsonProperty("PASSWDID")]
        public string PasswordID { get; set; }

        [JsonProperty("PASSWORD STATUS")]
        public string PasswordStatus { get; set; }

    }
}

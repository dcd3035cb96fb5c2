/*
 * Maps the Details of an account-list response: the resource's own fields (ID, name, type,
 * description, owner, location, department, URL, password policy) plus its Accounts and custom
 * fields arrays. Every scalar is a string, and an array stays null when its key is absent, since
 * nothing here initializes it.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProResourceAccountListResponseDetail
    {
        [JsonProperty("ACCOUNT LIST")]
        public PMProAccount[] Accounts { get; set; }

        [JsonProperty("CUSTOM FIELD")]
        public PMProCustomField[] CustomFields { get; set; }

        /// <summary>
        /// The property name DSNName differs from its "DNS NAME" key, so code must use the property
        /// name while JSON uses the key.
        /// </summary>
        [JsonProperty("DNS NAME")]
        public string DSNName { get; set; }

        [JsonProperty("DEPARTMENT")]
        public string Department { get; set; }

        [JsonProperty("LOCATION")]
        public string Location { get; set; }

        [JsonProperty("PASSWORD POLICY")]
        public string PasswordPolicy { get; set; }

        [JsonProperty("RESOURCE DESCRIPTION")]
        public string ResourceDescription { get; set; }

        [JsonProperty("RESOURCE ID")]
        public string ResourceID { get; set; }

        [JsonProperty("RESOURCE NAME")]
        public string ResourceName { get; set; }

        [JsonProperty("RESOURCE OWNER")]
        public string ResourceOwner { get; set; }

        [JsonProperty("RESOURCE TYPE")]
        public string ResourceType { get; set; }

        [JsonProperty("RESOURCE URL")]
        public string ResourceURL { get; set; }
    }
}

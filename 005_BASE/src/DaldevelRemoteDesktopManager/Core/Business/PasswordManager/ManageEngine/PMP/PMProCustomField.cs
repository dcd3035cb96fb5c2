/*
 * Maps one custom field entry found in the "CUSTOM FIELD" arrays of resource and account details;
 * column name, label, type and value all stay strings.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers
{
    public class PMProCustomField
    {

        [JsonProperty("CUSTOMFIELDCOLUMNNAME")]
        public string CustomFieldColumnName { get; set; }

        [JsonProperty("CUSTOMFIELDLABEL")]
        public string CustomFieldLabel { get; set; }

        [JsonProperty("CUSTOMFIELDTYPE")]
        public string CustomFieldType { get; set; }

        [JsonProperty("CUSTOMFIELDVALUE")]
        public string CustomFieldValue { get; set; }
    }
}

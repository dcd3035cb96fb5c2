using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A custom HTML field filled when a web entry logs in (beside user name, domain and password).
    /// </summary>
    public class WebCustomAutoFillHtmlItem : BaseEntrySettings
    {
        public string Name { get; set; }

        public string FormID { get; set; }

        public string HtmlControlID { get; set; }

        public string InputType { get; set; }

        public string Value { get; set; }

        /// <summary>Ask the value each time instead of storing it.</summary>
        public bool Prompt { get; set; }

        /// <summary>Mask the value (sensitive information).</summary>
        public bool Secure { get; set; }

        /// <summary>
        /// Value given for this session (prompted value, variables expanded); not stored.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string ResolvedValue { get; set; }

        /// <summary>
        /// The value to type in the page: the resolved value when one was given, else the stored value.
        /// </summary>
        public string GetResolvedValue()
        {
            return ResolvedValue ?? Value ?? string.Empty;
        }
    }
}

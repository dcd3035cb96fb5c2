using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        /// <summary>
        /// Set on a working copy (e.g. an entry opened with another credential entry) whose settings must be used as
        /// they are, without the user's own overrides of the entry; not stored.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool DisableUserSpecificSettings { get; set; }
    }
}

using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        /// <summary>
        /// Whether the session shows (a tab or window) when it opens: set on the copy opened as another entry's VPN
        /// (hidden tunnel, or the visibility the VPN settings ask for); not stored.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ConnectionVisibility Visibility { get; set; }
    }
}

using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class PasswordListItem
    {
        /// <summary>When the line expires, as shown in the lists; empty when it does not expire.</summary>
        [XmlIgnore]
        public string ExpirationDateTimeString => this.Expire ? this.ExpirationDateTime.ToString("g") : string.Empty;
    }
}

using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class BaseConnectionOverride
    {
        /// <summary>The user name kept on the override itself (older overrides); used when the embedded credentials have none.</summary>
        [DefaultValue("")]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// The initializer matches DefaultValue(""), so an unset domain is never null and
        /// XmlSerializer leaves it out.
        /// </summary>
        [DefaultValue("")]
        public string Domain { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Password { get; set; } = string.Empty;
    }
}

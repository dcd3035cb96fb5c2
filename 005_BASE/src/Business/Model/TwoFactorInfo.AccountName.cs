using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class TwoFactorInfo
    {
        /// <summary>The account name shown by the authenticator application (Google Authenticator) for this factor.</summary>
        [DefaultValue("")]
        public string AccountName { get; set; } = string.Empty;
    }
}

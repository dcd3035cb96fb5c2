using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Two-factor authentication of a data source or user: which factor and its configuration.
    [Serializable]
    public partial class TwoFactorInfo
    {
        [DefaultValue(TwoFactorAuthenticationType.None)]
        public TwoFactorAuthenticationType AuthenticationType { get; set; }

        // Secret of the factor (Google Authenticator key, Yubikey identity...).
        [DefaultValue("")]
        public string Key { get; set; } = string.Empty;

        // The user completed the configuration of the factor.
        [DefaultValue(false)]
        public bool IsConfigured { get; set; }

        // The factor was set up by an administrator and is completed by the user at first log on.
        [DefaultValue(false)]
        public bool IsPreConfigured { get; set; }

        // A factor is required.
        [XmlIgnore]
        public bool IsAvailable => this.AuthenticationType != TwoFactorAuthenticationType.None;

        public TwoFactorInfo Clone()
        {
            return (TwoFactorInfo)this.MemberwiseClone();
        }
    }
}

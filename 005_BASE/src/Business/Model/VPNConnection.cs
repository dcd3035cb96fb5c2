using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    // VPN settings of an entry (and of a data source): which VPN to open before the session, when, with which
    // credentials, and when to close it. Stored with the entry; passwords are kept encrypted (Safe* properties).
    [Serializable]
    public class VPNConnection
    {
        private const string PasswordKey = "9D2F4C1A-7E3B-4A65-8C0D-5B1E6F2A3C47";

        public VPNConnection()
        {
            this.AddOn = new VPNAddOnConnection();
            this.CloseMode = VPNCloseMode.WithConnection;
            this.AutoClose = true;
            this.AutofillDelay = 1000;
        }

        [DefaultValue(VPNApplication.None)]
        public VPNApplication Application { get; set; }

        [DefaultValue("")]
        public string ApplicationSubType { get; set; } = string.Empty;

        [DefaultValue(VPNMode.None)]
        public VPNMode Mode { get; set; }

        // Open the VPN whenever the entry is opened and the VPN is not opened yet.
        [DefaultValue(false)]
        public bool Enabled { get; set; }

        [DefaultValue(true)]
        public bool AutoClose { get; set; }

        [DefaultValue(VPNCloseMode.WithConnection)]
        public VPNCloseMode CloseMode { get; set; }

        // Name of the VPN as the system (or the VPN client) knows it.
        [DefaultValue("")]
        public string Name { get; set; } = string.Empty;

        [DefaultValue("")]
        public string VPNName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string VPNGroupName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string UserName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Domain { get; set; } = string.Empty;

        [XmlIgnore]
        public string Password
        {
            get => Decrypt(this.SafePassword);
            set => this.SafePassword = Encrypt(value);
        }

        [DefaultValue("")]
        public string SafePassword { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Secret { get; set; } = string.Empty;

        // Credentials taken from another entry instead of the fields above.
        [DefaultValue("")]
        public string VPNCredentialConnectionID { get; set; } = string.Empty;

        [DefaultValue("")]
        public string PersonalConnectionID { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialConnectionGroup { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialDynamicDescription { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialDynamicValue { get; set; } = string.Empty;

        [DefaultValue("")]
        public string PrivateVaultSearchString { get; set; } = string.Empty;

        // Open the VPN only when this network adapter is missing (VPNMode.AskIfNetworkNotFound).
        [DefaultValue("")]
        public string DetectNetworkAdapterName { get; set; } = string.Empty;

        // An existing session (SSH tunnel, RDP gateway, proxy tunnel...) used as the VPN.
        [DefaultValue("")]
        public string ExistingSessionID { get; set; } = string.Empty;

        // Seconds to wait for the existing session; negative values are markers set while opening.
        [DefaultValue(0)]
        public int ExistingSessionWaitTime { get; set; }

        [DefaultValue("")]
        public string ExistingGatewayID { get; set; } = string.Empty;

        [XmlIgnore]
        public string SecureGatewayOpenedConnectionID { get; set; } = string.Empty;

        [DefaultValue(false)]
        public bool UseDynamicPort { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }

        [DefaultValue(false)]
        public bool UseUnifiedVPN { get; set; }

        // Custom VPN: program run to open and to close the VPN.
        [DefaultValue("")]
        public string ExecutableFileName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string OpenArguments { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CloseArguments { get; set; } = string.Empty;

        // Seconds to wait after the open command.
        [DefaultValue(0)]
        public int WaitInterval { get; set; }

        [DefaultValue(false)]
        public bool IgnoreErrorCode { get; set; }

        // macOS VPN.
        [DefaultValue(AppleVPNMethod.AppleScript)]
        public AppleVPNMethod AppleVPNMethod { get; set; }

        [DefaultValue("")]
        public string AppleVPNName { get; set; } = string.Empty;

        // Milliseconds before credentials are typed into the system prompt.
        [DefaultValue(1000)]
        public int AutofillDelay { get; set; }

        [DefaultValue(false)]
        public bool SendCredentialsThroughKeystrokes { get; set; }

        [DefaultValue(false)]
        public bool ShowConsoleError { get; set; }

        // Cisco AnyConnect.
        [DefaultValue("")]
        public string CiscoUserName { get; set; } = string.Empty;

        [XmlIgnore]
        public string CiscoPassword
        {
            get => Decrypt(this.SafeCiscoPassword);
            set => this.SafeCiscoPassword = Encrypt(value);
        }

        [DefaultValue("")]
        public string SafeCiscoPassword { get; set; } = string.Empty;

        // SonicWall.
        [DefaultValue("")]
        public string SonicUserName { get; set; } = string.Empty;

        [XmlIgnore]
        public string SonicPassword
        {
            get => Decrypt(this.SafeSonicPassword);
            set => this.SafeSonicPassword = Encrypt(value);
        }

        [DefaultValue("")]
        public string SafeSonicPassword { get; set; } = string.Empty;

        // Settings of a VPN add-on.
        public VPNAddOnConnection AddOn { get; set; }

        public VPNConnection Clone()
        {
            var clone = (VPNConnection)this.MemberwiseClone();
            clone.AddOn = this.AddOn?.Clone() ?? new VPNAddOnConnection();
            return clone;
        }

        public bool ShouldSerializeAddOn()
        {
            return this.AddOn != null && !string.IsNullOrEmpty(this.AddOn.Properties);
        }

        private static string Encrypt(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, PasswordKey);
        }

        private static string Decrypt(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.DecryptBasic(value, PasswordKey);
        }
    }

    // Properties of a VPN add-on, kept as the add-on's own serialized string.
    [Serializable]
    public class VPNAddOnConnection
    {
        [DefaultValue("")]
        public string Properties { get; set; } = string.Empty;

        public VPNAddOnConnection Clone()
        {
            return (VPNAddOnConnection)this.MemberwiseClone();
        }
    }
}

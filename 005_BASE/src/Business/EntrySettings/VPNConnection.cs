using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// VPN settings of an entry (<see cref="Connection.VPN"/>) or of a data source.
    /// </summary>
    public class VPNConnection : BaseEntrySettings
    {
        public VPNApplication Application { get; set; }

        public string ApplicationSubType { get; set; }

        public VPNMode Mode { get; set; } = VPNMode.None;

        /// <summary>Always open the VPN before the entry.</summary>
        public bool Enabled { get; set; }

        public VPNCloseMode CloseMode { get; set; } = VPNCloseMode.WithConnection;

        public bool AutoClose { get; set; } = true;

        public string VPNGroupName { get; set; }

        public string DetectNetworkAdapterName { get; set; }

        /// <summary>Use <see cref="Connection.Terminal"/> rather than <see cref="Connection.TerminalMac"/> for an SSH VPN.</summary>
        public bool UseUnifiedVPN { get; set; } = true;

        // Generic VPN (name/host and credentials)
        public string Name { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string Secret { get; set; }

        // Credentials from another entry
        public string VPNCredentialConnectionID { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string PersonalConnectionID { get; set; }

        public string PrivateVaultSearchString { get; set; }

        // Existing session / gateway used as VPN
        public string ExistingSessionID { get; set; }

        public string ExistingGatewayID { get; set; }

        /// <summary>Seconds to wait for the existing session; negative values are special modes.</summary>
        public int ExistingSessionWaitTime { get; set; }

        public string SecureGatewayOpenedConnectionID { get; set; }

        public bool UseDynamicPort { get; set; }

        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }

        public bool UseOverSecureGateway { get; set; }

        public bool OverrideVisibility { get; set; }

        public ConnectionVisibility Visibility { get; set; } = ConnectionVisibility.Default;

        public bool OverrideParent { get; set; }

        public bool ForceAllowMultipleConnections { get; set; }

        // VPN link
        public string VPNLinkMacID { get; set; } = string.Empty;

        // Custom program
        public string ExecutableFileName { get; set; }

        public string OpenArguments { get; set; }

        public string CloseArguments { get; set; }

        /// <summary>Seconds to wait after starting the program.</summary>
        public int WaitInterval { get; set; }

        // macOS
        public AppleVPNMethod AppleVPNMethod { get; set; } = AppleVPNMethod.AppleScript;

        public string AppleVPNName { get; set; }

        /// <summary>Milliseconds between the keystrokes that type the credentials.</summary>
        public int AutofillDelay { get; set; } = 500;

        public bool SendCredentialsThroughKeystrokes { get; set; }

        public bool ShowConsoleError { get; set; }

        public bool IgnoreErrorCode { get; set; }

        // Cisco
        public string CiscoUserName { get; set; }

        public string CiscoPassword { get; set; }

        // SonicWall
        public string SonicProfile { get; set; }

        public string SonicServer { get; set; }

        public string SonicUserName { get; set; }

        public string SonicPassword { get; set; }

        public string SonicDomain { get; set; }

        public string SonicRealm { get; set; }

        // Add-on VPN
        private AddOnConnection addOn = new AddOnConnection();

        public AddOnConnection AddOn
        {
            get => addOn;
            set => addOn = value ?? new AddOnConnection();
        }

        /// <summary>Name shown for this VPN (logs): the VPN name, else the profile or server it opens.</summary>
        [XmlIgnore]
        [JsonIgnore]
        public string VPNName
        {
            get
            {
                return new[] { Name, AppleVPNName, SonicProfile, SonicServer, VPNGroupName }
                           .FirstOrDefault(value => !string.IsNullOrEmpty(value))
                       ?? string.Empty;
            }
        }

        public VPNConnection Clone()
        {
            return (VPNConnection)DeepClone();
        }
    }
}

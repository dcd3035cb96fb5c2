/*
 * Holds the Remote Desktop settings of an entry as plain auto-properties grouped into client and
 * credentials, Azure and Hyper-V, display, local resources, programs, experience, log off and
 * gateway. No member reads or changes another, so each value is stored as given without range or
 * consistency checks. Initializers set the defaults of a new instance: a 1024 by 768 custom size,
 * 20 reconnection attempts, compression on at Level2, and no gateway in use.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Remote Desktop (RDP) settings of an entry: <see cref="Connection.RDP"/>.
    /// </summary>
    public class RDPConnection : BaseEntrySettings
    {
        // Client and credentials
        public RDPType RDPType { get; set; } = RDPType.MicrosoftRDP;

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool PromptForCredsOnClient { get; set; }

        public bool RestrictedAdminMode { get; set; }

        /// <summary>
        /// NetworkLevelAuthentication and TlsSecurity start true, unlike the other booleans in this
        /// group, which start false.
        /// </summary>
        public bool NetworkLevelAuthentication { get; set; } = true;

        public bool TlsSecurity { get; set; } = true;

        public bool PublicMode { get; set; }

        // Azure / Hyper-V
        public string AzureRoleName { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at 0, while HyperVInstanceID below starts null.
        /// </summary>
        public int AzureInstanceID { get; set; }

        public string HyperVInstanceID { get; set; }

        public bool UseEnhancedSessionMode { get; set; }

        // Display
        public int CustomWidth { get; set; } = 1024;

        /// <summary>
        /// CustomHeight and CustomWidth are plain integers, so a zero or negative size is stored as
        /// given.
        /// </summary>
        public int CustomHeight { get; set; } = 768;

        public RDPScreenSizingMode ScreenSizingMode { get; set; } = RDPScreenSizingMode.MaintainAspectRatio;

        public bool Centered { get; set; }

        public bool MultiMonitors { get; set; }

        public bool BarPinned { get; set; } = true;

        public bool EnableSuperPan { get; set; }

        // Local resources
        /// <summary>True when the remote session may record audio from this computer.</summary>
        public bool AudioCaptureRedirectionMode { get; set; }

        /// <summary>
        /// Starts at DefaultBoolean.Default rather than an explicit value, like
        /// RDPLogOffWhenDisconnecting below.
        /// </summary>
        public DefaultBoolean SendInputAsUnicode { get; set; } = DefaultBoolean.Default;

        /// <summary>
        /// Both keyboard layout strings start as empty strings rather than null on a new instance.
        /// </summary>
        public string KeyboardLayoutText { get; set; } = string.Empty;

        public string KeyboardLayoutStr { get; set; } = string.Empty;

        public bool RedirectHomeMac { get; set; }

        public bool RedirectRootMac { get; set; }

        public bool RedirectDrivesMac { get; set; }

        /// <summary>
        /// Starts as an empty array, so a new instance can be enumerated with no null check,
        /// although the setter can still assign null.
        /// </summary>
        public string[] RedirectedDrives { get; set; } = new string[0];

        public bool RedirectDirectX { get; set; }

        public RDPVideoPlaybackMode VideoPlaybackMode { get; set; } = RDPVideoPlaybackMode.Default;

        public bool AllowBackgroundInput { get; set; }

        public int MinInputSendInterval { get; set; }

        // Programs
        public bool RemoteApp { get; set; }

        public string RemoteApplicationProgram { get; set; }

        public string RemoteApplicationCmdLine { get; set; }

        public string AfterLoginProgram { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at 0.
        /// </summary>
        public int AfterLoginDelay { get; set; }

        // Experience
        public bool Compression { get; set; } = true;

        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Level2;

        public int AutoReconnectionAttempts { get; set; } = 20;

        public RDPNetworkConnectionType ConnectionType { get; set; } = RDPNetworkConnectionType.NotSpecified;

        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; } = FreeRDPCodecLevel.Default;

        public string LoadBalanceInfo { get; set; }

        // Log off
        public RDPLogOffMethod RDPLogOffMethod { get; set; } = RDPLogOffMethod.Standard;

        public DefaultBoolean RDPLogOffWhenDisconnecting { get; set; } = DefaultBoolean.Default;

        // Gateway
        public RDPGatewayProfileUsageMethod GatewayProfileUsageMethod { get; set; } = RDPGatewayProfileUsageMethod.UseExplicitSettings;

        /// <summary>
        /// Gateway use starts off: explicit settings, DoNotUseAnRDPGateway, and AskForPassword as
        /// the credentials source.
        /// </summary>
        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; } = RDPGatewayUsageMethod.DoNotUseAnRDPGateway;

        public string GatewayHostname { get; set; }

        public RDPGatewayCredentialsSource GatewayCredentialsSource { get; set; } = RDPGatewayCredentialsSource.AskForPassword;

        public string GatewayAccessToken { get; set; }

        public FreeRDPGatewayTransport FreeRDPGatewayTransport { get; set; } = FreeRDPGatewayTransport.Auto;

        public bool PingForGateway { get; set; }

        /// <summary>Use the gateway credentials for the remote computer too.</summary>
        public bool PromptCredentialOnce { get; set; }

        public string GatewayUserName { get; set; }

        public string GatewayDomain { get; set; }

        public string GatewayPassword { get; set; }

        /// <summary>
        /// These IDs, the group, the dynamic value and the search string sit beside the inline
        /// gateway user name, domain and password; nothing here keeps them consistent with each
        /// other or with GatewayCredentialsSource.
        /// </summary>
        public string GatewayCredentialConnectionID { get; set; }

        public string GatewayCredentialConnectionGroup { get; set; }

        public string GatewayCredentialDynamicValue { get; set; }

        public string GatewayPersonalConnectionID { get; set; }

        public string GatewayPrivateVaultSearchString { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at the enum value numbered 0.
        /// </summary>
        public CredentialInheritedMode GatewayCredentialInheritedMode { get; set; }
    }
}

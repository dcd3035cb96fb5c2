// Icon names of the session, folder, data entry and credential kinds described in 005_BASE/src/Business.
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SvgNames
    {
        /// <summary>
        /// Each value equals its member name. These are const, so every caller compiles a copy of
        /// the value, and changing one means rebuilding its callers.
        /// </summary>
        public const string AppleRemoteDesktop = "AppleRemoteDesktop";
        public const string CredentialAuthAnvilPasswordServer = "CredentialAuthAnvilPasswordServer";
        public const string CredentialAzureKeyVault = "CredentialAzureKeyVault";
        public const string CredentialConnectionString = "CredentialConnectionString";
        public const string CredentialCyberArk = "CredentialCyberArk";
        /// <summary>
        /// CredentialCyberArk and CredentialCyberArkAim are separate names. Only CyberArkAim also
        /// has a CredentialResolverConnectionType_ text.
        /// </summary>
        public const string CredentialCyberArkAim = "CredentialCyberArkAim";
        public const string CredentialDPS = "CredentialDPS";
        public const string CredentialDaldevelHub = "CredentialDaldevelHub";
        public const string CredentialDashlane = "CredentialDashlane";
        public const string CredentialDefault = "CredentialDefault";
        public const string CredentialKeeper = "CredentialKeeper";
        public const string CredentialLastPass = "CredentialLastPass";
        public const string CredentialOTP = "CredentialOTP";
        public const string CredentialOnePassword = "CredentialOnePassword";
        public const string CredentialPMPro = "CredentialPMPro";
        public const string CredentialPassPortal = "CredentialPassPortal";
        public const string CredentialPasswordList = "CredentialPasswordList";
        public const string CredentialPasswordSafe = "CredentialPasswordSafe";
        public const string CredentialPrivateKey = "CredentialPrivateKey";
        public const string CredentialSecretServer = "CredentialSecretServer";
        public const string CredentialTeamPass = "CredentialTeamPass";
        public const string CredentialTrueKey = "CredentialTrueKey";
        public const string CredentialZohoVault = "CredentialZohoVault";
        public const string DataEntryAlarm = "DataEntryAlarm";
        public const string DataEntryBank = "DataEntryBank";
        public const string DataEntryCredential = "DataEntryCredential";
        public const string DataEntryDriverLicense = "DataEntryDriverLicense";
        public const string DataEntryEmailAccount = "DataEntryEmailAccount";
        public const string DataEntryMembership = "DataEntryMembership";
        public const string DataEntryOther = "DataEntryOther";
        public const string DataEntryPassport = "DataEntryPassport";
        public const string DataEntrySafeDeposit = "DataEntrySafeDeposit";
        public const string DataEntrySecureNote = "DataEntrySecureNote";
        public const string DataEntrySocialSecurityNumber = "DataEntrySocialSecurityNumber";
        public const string DataEntrySoftware = "DataEntrySoftware";
        public const string DataEntryWeb = "DataEntryWeb";
        public const string DataEntryWifi = "DataEntryWifi";
        /// <summary>
        /// SvgNames sits in the Managers namespace even though its files are under Properties.
        /// </summary>
        public const string GroupCompany = "GroupCompany";
        public const string GroupCustomer = "GroupCustomer";
        public const string GroupDatabase = "GroupDatabase";
        public const string GroupDevice = "GroupDevice";
        public const string GroupDomain = "GroupDomain";
        public const string GroupIdentity = "GroupIdentity";
        public const string GroupPrinter = "GroupPrinter";
        public const string GroupServer = "GroupServer";
        public const string GroupSite = "GroupSite";
        public const string GroupSoftware = "GroupSoftware";
        public const string GroupWorkstation = "GroupWorkstation";
        /// <summary>
        /// Session icons carry no prefix, unlike the Credential, DataEntry and Group names above.
        /// </summary>
        public const string RDP = "RDP";
        public const string TeamViewer = "TeamViewer";
        public const string VNC = "VNC";
        public const string Wayk = "Wayk";
        public const string WebBrowser = "WebBrowser";
    }
}

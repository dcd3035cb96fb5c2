// Display names of the kinds of folders, data entries and credential entries, and of the TeamViewer session type.
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class BusinessResources
    {
        /// <summary>
        /// Each property returns the same string literal on every call. Unlike
        /// ResourceLookup.GetString, it ignores the culture.
        /// </summary>
        public static string ConnectionType_TeamViewer => "TeamViewer";
        /// <summary>
        /// The members are sorted by name in ordinal order ("PMPro" comes before "PassPortal"),
        /// grouped by prefix.
        /// </summary>
        public static string CredentialResolverConnectionType_AuthAnvilPasswordServer => "AuthAnvil Password Server";
        public static string CredentialResolverConnectionType_AzureKeyVault => "Azure Key Vault";
        public static string CredentialResolverConnectionType_ConnectionString => "Connection string";
        public static string CredentialResolverConnectionType_CyberArkAim => "CyberArk AIM";
        public static string CredentialResolverConnectionType_Dashlane => "Dashlane";
        /// <summary>
        /// The key says Default but the text says "Username / password", so search by key, not by
        /// wording.
        /// </summary>
        public static string CredentialResolverConnectionType_Default => "Username / password";
        public static string CredentialResolverConnectionType_LastPass => "LastPass";
        public static string CredentialResolverConnectionType_OTP => "One-time password (OTP)";
        public static string CredentialResolverConnectionType_PMPro => "Password Manager Pro";
        public static string CredentialResolverConnectionType_PassPortal => "PassPortal";
        public static string CredentialResolverConnectionType_PasswordList => "Password list";
        public static string CredentialResolverConnectionType_PasswordSafe => "Password Safe";
        public static string CredentialResolverConnectionType_PrivateKey => "Private key";
        public static string CredentialResolverConnectionType_SecretServer => "Secret Server";
        public static string CredentialResolverConnectionType_TeamPass => "TeamPass";
        public static string CredentialResolverConnectionType_TrueKey => "True Key";
        public static string CredentialResolverConnectionType_ZohoVault => "Zoho Vault";
        public static string DataEntryConnectionType_Alarm => "Alarm";
        public static string DataEntryConnectionType_Bank => "Bank account";
        public static string DataEntryConnectionType_Credential => "Credential";
        public static string DataEntryConnectionType_DriverLicense => "Driver's license";
        public static string DataEntryConnectionType_EmailAccount => "Email account";
        public static string DataEntryConnectionType_Membership => "Membership";
        public static string DataEntryConnectionType_Other => "Other";
        public static string DataEntryConnectionType_Passport => "Passport";
        public static string DataEntryConnectionType_SafeDeposit => "Safety deposit box";
        public static string DataEntryConnectionType_SecureNote => "Secure note";
        public static string DataEntryConnectionType_SocialSecurityNumber => "Social security number";
        public static string DataEntryConnectionType_Software => "Software";
        public static string DataEntryConnectionType_Web => "Web";
        public static string DataEntryConnectionType_Wifi => "Wi-Fi";
        /// <summary>
        /// The Group prefix here matches the Group prefix of the icon names in SvgNames.
        /// </summary>
        public static string GroupConnectionType_Company => "Company";
        public static string GroupConnectionType_Customer => "Customer";
        public static string GroupConnectionType_Database => "Database";
        public static string GroupConnectionType_Device => "Device";
        public static string GroupConnectionType_Domain => "Domain";
        public static string GroupConnectionType_Folder => "Folder";
        public static string GroupConnectionType_Identity => "Identity";
        public static string GroupConnectionType_Printer => "Printer";
        public static string GroupConnectionType_Server => "Server";
        public static string GroupConnectionType_Site => "Site";
        public static string GroupConnectionType_Software => "Software";
        public static string GroupConnectionType_Workstation => "Workstation";
    }
}

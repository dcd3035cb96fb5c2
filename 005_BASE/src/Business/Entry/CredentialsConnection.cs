/*
 * Holds every credential setting an entry can carry as one flat, serializable bag of properties.
 * It covers the kind chosen in CredentialType; the embedded user name, password and domain; the
 * private key, one-time password and connection string settings; and one group of prefixed
 * properties per external vault. Strings start as string.Empty and the password list as an empty
 * array, so readers such as IsEmptyEmbeddedCredentials test content without null checks. Clone
 * deep-copies the object but keeps its in-memory Cid. The To/Set pairs move the connection string
 * and private key groups to and from DataConnectionString and DataPrivateKey, and the setters
 * ignore a null argument and turn null strings back into empty ones.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credential settings of an entry: the kind of credential (<see cref="CredentialType"/>) and the settings of
    /// every credential kind (user name/password, private key, OTP, connection string and the external vaults).
    /// </summary>
    public class CredentialsConnection
    {
        /// <summary>Identity of this settings object while it is in memory (kept across variable resolution).</summary>
        [XmlIgnore, JsonIgnore]
        public Guid Cid { get; set; } = Guid.NewGuid();

        /// <summary>Whether an insecure (non TLS) channel may be used to reach the vault.</summary>
        public bool CanUseInsecure { get; set; }

        /// <summary>True when nothing was entered in these embedded credentials yet.</summary>
        [XmlIgnore, JsonIgnore]
        public bool IsEmptyEmbeddedCredentials => CredentialType == CredentialResolverConnectionType.None
                                                  && string.IsNullOrEmpty(UserName)
                                                  && string.IsNullOrEmpty(Password)
                                                  && string.IsNullOrEmpty(Domain)
                                                  && string.IsNullOrEmpty(PrivateKeyData)
                                                  && string.IsNullOrEmpty(PrivateKeyFileName);

        /// <summary>
        /// Like every string property in this class, this starts as string.Empty rather than null,
        /// so code reading a freshly made object never has to guard against null before comparing
        /// or measuring it.
        /// </summary>
        public string AuthAnvilPasswordServerCertificatePath { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerCredentialName { get; set; } = string.Empty;

        public AuthAnvilPasswordServerListMode AuthAnvilPasswordServerListMode { get; set; }

        /// <summary>
        /// Starts at 1 rather than int's default of 0, so a new object already carries organization
        /// number 1 before anything is entered.
        /// </summary>
        public int AuthAnvilPasswordServerOrganizationID { get; set; } = 1;

        public string AuthAnvilPasswordServerPassword { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerPasswordGuid { get; set; } = string.Empty;

        /// <summary>
        /// Tagged sensitive through SensitivePropertyAttribute. Code that walks properties for that
        /// tag can treat this value apart from the plain settings around it. The same tag appears
        /// on the other secret keys and tokens below.
        /// </summary>
        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string AuthAnvilPasswordServerPrivateVaultKey { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerUsername { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerWebUrl { get; set; } = string.Empty;

        public bool AzureKeyVaultAlwaysPromptWithList { get; set; }

        public string AzureKeyVaultClientID { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string AzureKeyVaultClientSecret { get; set; } = string.Empty;

        public string AzureKeyVaultSecretName { get; set; } = string.Empty;

        public string AzureKeyVaultURL { get; set; } = string.Empty;

        public bool AzureKeyVaultUseMyAccountSettings { get; set; }

        public string AzureKeyVaultUsername { get; set; } = string.Empty;

        public string ConnectionString { get; set; } = string.Empty;

        public string ConnectionSubType { get; set; } = string.Empty;

        public string CredentialManagerEntry { get; set; } = string.Empty;

        /// <summary>
        /// IsEmptyEmbeddedCredentials counts the object as empty only while this equals
        /// CredentialResolverConnectionType.None. Choosing any other kind makes the object
        /// non-empty even when every text field is blank.
        /// </summary>
        public CredentialResolverConnectionType CredentialType { get; set; }

        public string CyberArkAccountID { get; set; } = string.Empty;

        public string CyberArkAimApplicationId { get; set; } = string.Empty;

        public CyberArkAimCertificateMode CyberArkAimCertificateMode { get; set; }

        public string CyberArkAimCertificateThumbprint { get; set; } = string.Empty;

        public string CyberArkAimFolder { get; set; } = string.Empty;

        public string CyberArkAimObject { get; set; } = string.Empty;

        public bool CyberArkAimPromptForReason { get; set; }

        public string CyberArkAimSafeName { get; set; } = string.Empty;

        public string CyberArkAimUrl { get; set; } = string.Empty;

        public bool CyberArkAimUseMyAccountSettings { get; set; }

        public bool CyberArkAlwaysPromptWithList { get; set; }

        public CyberArkApiVersion CyberArkApiVersion { get; set; }

        public CyberArkAuthenticationMode CyberArkAuthenticationMode { get; set; }

        public string CyberArkDomainCustomField { get; set; } = string.Empty;

        public CyberArkDomainField CyberArkDomainField { get; set; }

        public CyberArkDomainSearchMethod CyberArkDomainSearchMethod { get; set; }

        public string CyberArkKeywords { get; set; } = string.Empty;

        public string CyberArkPassword { get; set; } = string.Empty;

        public string CyberArkSafeName { get; set; } = string.Empty;

        public string CyberArkUrl { get; set; } = string.Empty;

        public bool CyberArkUseMyAccountSettings { get; set; }

        public string CyberArkUsername { get; set; } = string.Empty;

        public string CyberArkVirtualDirectoryName { get; set; } = string.Empty;

        public bool DPSAlwaysAskPassword { get; set; }

        public bool DPSAlwaysPromptWithList { get; set; }

        public string DPSCredentialId { get; set; } = string.Empty;

        public string DPSCredentialName { get; set; } = string.Empty;

        public string DPSPassword { get; set; } = string.Empty;

        public string DPSRepositoryID { get; set; } = string.Empty;

        public string DPSRepositoryName { get; set; } = string.Empty;

        public string DPSServer { get; set; } = string.Empty;

        public bool DPSUseAzureADAuthentication { get; set; }

        public bool DPSUseMyAccountSettings { get; set; }

        public bool DPSUseWindowsAuthentication { get; set; }

        public string DPSUsername { get; set; } = string.Empty;

        public bool DaldevelHubAlwaysPromptWithList { get; set; }

        public string DaldevelHubCredentialID { get; set; } = string.Empty;

        public string DaldevelHubEntryID { get; set; } = string.Empty;

        public string DaldevelHubEntryName { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string DaldevelHubMasterKey { get; set; } = string.Empty;

        public string DaldevelHubServer { get; set; } = string.Empty;

        public string DaldevelHubVaultID { get; set; } = string.Empty;

        public string DaldevelHubVaultName { get; set; } = string.Empty;

        public string DashlaneAccountID { get; set; } = string.Empty;

        public string DashlaneAccountName { get; set; } = string.Empty;

        public bool DashlaneAlwaysPromptWithList { get; set; }

        public string DashlanePassword { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string DashlaneUKI { get; set; } = string.Empty;

        public bool DashlaneUseMyAccountSettings { get; set; }

        public string DashlaneUsername { get; set; } = string.Empty;

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public CredentialEntryAction DefaultAction { get; set; }

        /// <summary>
        /// One of the five strings IsEmptyEmbeddedCredentials checks. A domain alone, with no user
        /// name or password, is enough to make the embedded credentials count as entered.
        /// </summary>
        public string Domain { get; set; } = string.Empty;

        public CredentialHostResolvingSource HostCredentialSource { get; set; }

        public string KeeperAccountId { get; set; } = string.Empty;

        public string KeeperAccountName { get; set; } = string.Empty;

        public bool KeeperAlwaysPromptForPassword { get; set; }

        public bool KeeperAlwaysPromptWithList { get; set; }

        public string KeeperPassword { get; set; } = string.Empty;

        public bool KeeperUseMyAccountSettings { get; set; }

        public string KeeperUsername { get; set; } = string.Empty;

        public string LastPassAccountName { get; set; } = string.Empty;

        public bool LastPassAlwaysPromptForPassword { get; set; }

        public bool LastPassAlwaysPromptWithList { get; set; }

        public LastPassModeType LastPassMode { get; set; }

        public string LastPassName { get; set; } = string.Empty;

        public string LastPassPassword { get; set; } = string.Empty;

        public string MnemonicPassword { get; set; } = string.Empty;

        /// <summary>
        /// Starts as the enum value whose underlying number is 6 rather than the zero default an
        /// enum property would otherwise get. A new object therefore holds that value without any
        /// assignment.
        /// </summary>
        public OTPCodeSize OTPCodeSize { get; set; } = (OTPCodeSize)6;

        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string OTPKey { get; set; } = string.Empty;

        public string OTPQRCodeAccountName { get; set; } = string.Empty;

        public string OTPQRCodeApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 30 rather than 0, so a new object never carries a zero step.
        /// </summary>
        public int OTPTimeStep { get; set; } = 30;

        public string OnePasswordAccountId { get; set; } = string.Empty;

        public string OnePasswordAccountName { get; set; } = string.Empty;

        public bool OnePasswordAlwaysPromptForPassword { get; set; }

        public string OnePasswordDatabasePassword { get; set; } = string.Empty;

        public OnePasswordModeType OnePasswordMode { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string OnePasswordSecretKey { get; set; } = string.Empty;

        public bool OnePasswordUseMyAccountSettings { get; set; }

        public string OnePasswordUsername { get; set; } = string.Empty;

        public string OnePasswordUuid { get; set; } = string.Empty;

        public string OnePasswordVaultID { get; set; } = string.Empty;

        public string OnePasswordWebDomainField { get; set; } = string.Empty;

        public OnePasswordWebEndpoint OnePasswordWebEndpoint { get; set; }

        public OnePasswordWebHostMode OnePasswordWebHostMode { get; set; }

        public string OnePasswordWebUrl { get; set; } = string.Empty;

        public string PMProAccountID { get; set; } = string.Empty;

        public string PMProAccountName { get; set; } = string.Empty;

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string PMProAuthToken { get; set; } = string.Empty;

        public string PMProDomainOverride { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 7272, so the port has a nonzero value before the user changes it.
        /// </summary>
        public int PMProPort { get; set; } = 7272;

        public string PMProResourceID { get; set; } = string.Empty;

        public string PMProResourceName { get; set; } = string.Empty;

        public bool PMProUseMyAccountSettings { get; set; }

        public string PMProWebUrl { get; set; } = string.Empty;

        public string PassPortalEndPoint { get; set; } = string.Empty;

        public PassPortalHostMode PassPortalHostMode { get; set; }

        public string PassPortalOrganizationPassphrase { get; set; } = string.Empty;

        public string PassPortalPassword { get; set; } = string.Empty;

        public string PassPortalPasswordClientID { get; set; } = string.Empty;

        public string PassPortalPasswordClientName { get; set; } = string.Empty;

        public string PassPortalPasswordCredentialName { get; set; } = string.Empty;

        public string PassPortalPasswordDescription { get; set; } = string.Empty;

        public string PassPortalPasswordID { get; set; } = string.Empty;

        public string PassPortalPasswordUserName { get; set; } = string.Empty;

        public bool PassPortalPromptForOrganizationPassphrase { get; set; }

        public bool PassPortalPromptWithPasswordList { get; set; }

        public string PassPortalUrl { get; set; } = string.Empty;

        public string PassPortalUsername { get; set; } = string.Empty;

        /// <summary>
        /// Together with UserName, Domain and the private key data and file name, this is one of
        /// the strings that must all be empty for IsEmptyEmbeddedCredentials to be true.
        /// </summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty array, not null, so Length and foreach work on a new object. Arrays
        /// have a fixed length, so adding or removing an item means assigning a whole new array
        /// here.
        /// </summary>
        public PasswordListItem[] PasswordList { get; set; } = new PasswordListItem[0];

        public PasswordListSortPriority PasswordListSortPriority { get; set; }

        public string PasswordSafeDatabase { get; set; } = string.Empty;

        public string PasswordSafeGroup { get; set; } = string.Empty;

        public string PasswordSafeTitle { get; set; } = string.Empty;

        public string PasswordSafeUuid { get; set; } = string.Empty;

        public bool PasswordStateUseDefaultCredentials { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string PasswordstateAPIKey { get; set; } = string.Empty;

        public PasswordStateApiMode PasswordstateAPIMode { get; set; }

        public string PasswordstateDomain { get; set; } = string.Empty;

        public string PasswordstatePassword { get; set; } = string.Empty;

        /// <summary>
        /// Numeric identifiers such as this one and PasswordstatePasswordListID default to 0, since
        /// int has no empty-string form.
        /// </summary>
        public int PasswordstatePasswordID { get; set; }

        public string PasswordstatePasswordListCustomImage { get; set; } = string.Empty;

        public int PasswordstatePasswordListID { get; set; }

        public string PasswordstatePasswordListName { get; set; } = string.Empty;

        public string PasswordstatePasswordName { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 443, the standard HTTPS port, rather than 0.
        /// </summary>
        public int PasswordstatePort { get; set; } = 443;

        public bool PasswordstateUseMyAccountSettings { get; set; }

        public string PasswordstateUsername { get; set; } = string.Empty;

        public string PasswordstateWebUrl { get; set; } = string.Empty;

        public string PleasantPasswordServerCredentialID { get; set; } = string.Empty;

        public string PleasantPasswordServerCredentialName { get; set; } = string.Empty;

        public string PleasantPasswordServerPassword { get; set; } = string.Empty;

        /// <summary>
        /// Typed decimal, unlike the int ports around it. It starts at 10001, and whole numbers
        /// assigned from int convert to it implicitly.
        /// </summary>
        public decimal PleasantPasswordServerPort { get; set; } = 10001;

        public string PleasantPasswordServerUserName { get; set; } = string.Empty;

        public string PleasantPasswordServerWebUrl { get; set; } = string.Empty;

        /// <summary>
        /// Both this key text and PrivateKeyFileName feed IsEmptyEmbeddedCredentials, so either one
        /// on its own makes the entry non-empty. SetPrivateKey writes it, and a null there becomes
        /// string.Empty.
        /// </summary>
        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string PrivateKeyData { get; set; } = string.Empty;

        public string PrivateKeyFileName { get; set; } = string.Empty;

        public string PrivateKeyOverridePassword { get; set; } = string.Empty;

        public string PrivateKeyOverrideUsername { get; set; } = string.Empty;

        /// <summary>
        /// SetPrivateKey assigns this before PrivateKeyPromptForPassPhrase, because the prompt flag
        /// is computed from the passphrase value just stored.
        /// </summary>
        public string PrivateKeyPassPhrase { get; set; } = string.Empty;

        /// <summary>
        /// SetPrivateKey stores true here only when the stored passphrase is empty. Assigning the
        /// property directly bypasses that rule, so a passphrase and a true flag can coexist.
        /// </summary>
        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public bool PromptForCredential { get; set; }

        public bool PromptForPassword { get; set; }

        public SecretServerCredentialMode SecretServerCredentialMode { get; set; }

        public string SecretServerDomain { get; set; } = string.Empty;

        public string SecretServerDomainField { get; set; } = string.Empty;

        public string SecretServerFilter { get; set; } = string.Empty;

        public string SecretServerName { get; set; } = string.Empty;

        public string SecretServerOrganization { get; set; } = string.Empty;

        public string SecretServerPasswordField { get; set; } = string.Empty;

        public string SecretServerPrivateKeyModeDomain { get; set; } = string.Empty;

        public string SecretServerPrivateKeyModePassword { get; set; } = string.Empty;

        public string SecretServerPrivateKeyModeUsername { get; set; } = string.Empty;

        public string SecretServerSecretId { get; set; } = string.Empty;

        public string SecretServerTemplate { get; set; } = string.Empty;

        public bool SecretServerTrimMachineDomainAfterFirstDot { get; set; }

        public bool SecretServerUseRadiusPassword { get; set; }

        public string SecretServerUsername { get; set; } = string.Empty;

        public string SecretServerUsernameField { get; set; } = string.Empty;

        public string SecretServerWebUrl { get; set; } = string.Empty;

        /// <summary>
        /// Typed long rather than string like most account identifiers here, so its unset value is
        /// 0.
        /// </summary>
        public long StickyPasswordAccountId { get; set; }

        public string StickyPasswordAccountName { get; set; } = string.Empty;

        public bool StickyPasswordAlwaysPromptForPassword { get; set; }

        public bool StickyPasswordAlwaysPromptWithList { get; set; }

        public string StickyPasswordCredentialUsername { get; set; } = string.Empty;

        public string StickyPasswordPassword { get; set; } = string.Empty;

        public string StickyPasswordUsername { get; set; } = string.Empty;

        public string TeamPassAccount { get; set; } = string.Empty;

        public string TeamPassAccountID { get; set; } = string.Empty;

        public bool TeamPassAlwaysPromptWithList { get; set; }

        [SensitiveProperty(SensitivePropertyType.Sensitive)]
        public string TeamPassApiKey { get; set; } = string.Empty;

        public string TeamPassHost { get; set; } = string.Empty;

        public bool TeamPassUsePersonalCredential { get; set; }

        public string TeamPassUsername { get; set; } = string.Empty;

        public string TrueKeyAccountID { get; set; } = string.Empty;

        public string TrueKeyAccountTitle { get; set; } = string.Empty;

        public bool TrueKeyAlwaysPromptWithList { get; set; }

        public string TrueKeyEmail { get; set; } = string.Empty;

        public string TrueKeyPassword { get; set; } = string.Empty;

        public bool UseMyAccountSettings { get; set; }

        public bool UseMyAccountSettingsForHost { get; set; }

        /// <summary>
        /// Part of the emptiness test in IsEmptyEmbeddedCredentials. Any user name makes the
        /// embedded credentials count as entered.
        /// </summary>
        public string UserName { get; set; } = string.Empty;

        public WebBrowserApplication WebBrowserApplication { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at 0, unlike the ports above that get a nonzero
        /// default.
        /// </summary>
        public int WebFillerPort { get; set; }

        public string ZohoVaultAccountID { get; set; } = string.Empty;

        public string ZohoVaultAccountName { get; set; } = string.Empty;

        public bool ZohoVaultAlwaysPromptForPassword { get; set; }

        public bool ZohoVaultAlwaysPromptWithList { get; set; }

        public string ZohoVaultPassphrase { get; set; } = string.Empty;

        public string ZohoVaultPassword { get; set; } = string.Empty;

        public string ZohoVaultUsername { get; set; } = string.Empty;

        /// <summary>
        /// Returns an independent copy. Changing the clone's properties, arrays included if
        /// DeepCopy copies them deeply, leaves this object as it was, while both share one Cid.
        /// </summary>
        public CredentialsConnection Clone()
        {
            // EntryCloner.DeepCopy builds the copy. Cid is excluded from XML and JSON, so it is
            // set again on the next line instead of relying on the copy to carry it.
            CredentialsConnection clone = EntryCloner.DeepCopy(this);
            // Copying the identity lets code that matches settings objects by Cid treat the clone
            // as the same object as this one.
            clone.Cid = Cid;
            return clone;
        }

        /// <summary>
        /// Packs ConnectionString, DataProviderType and DataSourceType into a new
        /// DataConnectionString each call. Editing the result does not change this object until it
        /// is passed back to SetConnectionString.
        /// </summary>
        public DataConnectionString ToConnectionString()
        {
            return new DataConnectionString
            {
                ConnectionString = ConnectionString,
                DataProviderType = DataProviderType,
                DataSourceType = DataSourceType,
            };
        }

        /// <summary>
        /// The counterpart of ToConnectionString. It copies the three values back, so a round trip
        /// through both methods leaves them unchanged.
        /// </summary>
        public void SetConnectionString(DataConnectionString connectionString)
        {
            // A null argument leaves every field as it was instead of clearing the connection
            // string group.
            if (connectionString == null)
            {
                return;
            }

            // Maps a null string to string.Empty so ConnectionString keeps the class's never-null
            // default.
            ConnectionString = connectionString.ConnectionString ?? string.Empty;
            DataProviderType = connectionString.DataProviderType;
            DataSourceType = connectionString.DataSourceType;
        }

        /// <summary>
        /// Packs the seven private key properties into a new DataPrivateKey, the same set
        /// SetPrivateKey writes back.
        /// </summary>
        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = PrivateKeyType,
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyOverrideUsername = PrivateKeyOverrideUsername,
                PrivateKeyOverridePassword = PrivateKeyOverridePassword,
            };
        }

        /// <summary>
        /// Copies a DataPrivateKey back into the private key properties. Strings are normalized to
        /// string.Empty, and the prompt flag is adjusted to the passphrase.
        /// </summary>
        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            // A null argument leaves the private key settings untouched.
            if (privateKey == null)
            {
                return;
            }

            PrivateKeyType = privateKey.PrivateKeyType;
            // Each string from the argument falls back to string.Empty when null, so the private
            // key group stays free of nulls.
            PrivateKeyData = privateKey.PrivateKeyData ?? string.Empty;
            PrivateKeyFileName = privateKey.PrivateKeyFileName ?? string.Empty;
            PrivateKeyPassPhrase = privateKey.PrivateKeyPassPhrase ?? string.Empty;
            // This must run after the passphrase assignment above, since it reads the value just
            // stored. For example, an incoming flag of true with passphrase "abc" stores false.
            // The same flag with a null passphrase stores string.Empty as the passphrase and keeps
            // true.
            PrivateKeyPromptForPassPhrase = privateKey.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(PrivateKeyPassPhrase);
            PrivateKeyOverrideUsername = privateKey.PrivateKeyOverrideUsername ?? string.Empty;
            PrivateKeyOverridePassword = privateKey.PrivateKeyOverridePassword ?? string.Empty;
        }
    }
}

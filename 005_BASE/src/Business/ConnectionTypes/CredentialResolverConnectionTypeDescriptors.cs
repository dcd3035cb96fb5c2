using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>User name, domain and password kept in the entry.</summary>
    public class DefaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DefaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_Default, CredentialResolverConnectionType.Default, SvgNames.CredentialDefault)
        {
            this.IsGeneral = true;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Windows Credential Manager (Windows only).</summary>
    public class WindowsVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public WindowsVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_WindowsVault, CredentialResolverConnectionType.WindowsVault, SvgNames.CredentialWindowsVault)
        {
            // Kept by another desktop system only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Database connection string.</summary>
    public class ConnectionStringCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ConnectionStringCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_ConnectionString, CredentialResolverConnectionType.ConnectionString, SvgNames.CredentialConnectionString)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>SSH private key and its pass phrase.</summary>
    public class PrivateKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PrivateKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PrivateKey, CredentialResolverConnectionType.PrivateKey, SvgNames.CredentialPrivateKey)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialPrivateKeyResolver(credentialConnection);
    }

    /// <summary>One-time password (TOTP) secret.</summary>
    public class OTPCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public OTPCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_OTP, CredentialResolverConnectionType.OTP, SvgNames.CredentialOTP)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>List of accounts to pick from.</summary>
    public class PasswordListResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordListResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_MultiCredentials, CredentialResolverConnectionType.MultiCredentials, SvgNames.CredentialMultiCredentials)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>API key and its secret.</summary>
    public class ApiKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ApiKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_ApiKey, CredentialResolverConnectionType.ApiKey, SvgNames.CredentialApiKey)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Apple Keychain (macOS only).</summary>
    public class AppleKeychainCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public AppleKeychainCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_AppleKeychain, CredentialResolverConnectionType.AppleKeychain, SvgNames.CredentialAppleKeychain)
        {
            // Kept by another desktop system only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new AppleKeychainCredentialResolver(credentialConnection);
    }

    /// <summary>AuthAnvil Password Server account.</summary>
    public class AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_AuthAnvil, CredentialResolverConnectionType.AuthAnvil, SvgNames.CredentialAuthAnvil)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialAuthAnvilPasswordResolver(credentialConnection);
    }

    /// <summary>Secret of an Azure Key Vault.</summary>
    public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public AzureKeyVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_AzureKeyVault, CredentialResolverConnectionType.AzureKeyVault, SvgNames.CredentialAzureKeyVault)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>CyberArk Application Identity Manager account.</summary>
    public class CyberArkAimCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public CyberArkAimCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_CyberArkAim, CredentialResolverConnectionType.CyberArkAim, SvgNames.CredentialCyberArkAim)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialCyberArkAimResolver(credentialConnection);
    }

    /// <summary>CyberArk vault account.</summary>
    public class CyberArkCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public CyberArkCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_CyberArk, CredentialResolverConnectionType.CyberArk, SvgNames.CredentialCyberArk)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialCyberArkResolver(credentialConnection);
    }

    /// <summary>Dashlane vault entry.</summary>
    public class DashlaneCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DashlaneCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PasswordmanagerDashlaneVault, CredentialResolverConnectionType.PasswordmanagerDashlaneVault, SvgNames.CredentialPasswordmanagerDashlaneVault)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialDashlaneResolver(credentialConnection);
    }

    /// <summary>Entry of a Daldevel Hub vault.</summary>
    public class DaldevelHubCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DaldevelHubCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Hub, CredentialResolverConnectionType.DaldevelHub, SvgNames.CredentialDaldevelHub)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Entry of a Daldevel Password Server.</summary>
    public class DPSCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DPSCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_DPS, CredentialResolverConnectionType.DaldevelPasswordServer, SvgNames.CredentialDaldevelPasswordServer)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Login saved in Firefox.</summary>
    public class FirefoxCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public FirefoxCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_Firefox, CredentialResolverConnectionType.Firefox, SvgNames.CredentialFirefox)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Login saved in Google Chrome.</summary>
    public class GoogleChromeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public GoogleChromeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_GoogleChrome, CredentialResolverConnectionType.GoogleChrome, SvgNames.CredentialGoogleChrome)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Entry of a KeePass database.</summary>
    public class KeePassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public KeePassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_KeePass, CredentialResolverConnectionType.KeePass, SvgNames.CredentialKeePass)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialKeePassResolver(credentialConnection);
    }

    /// <summary>Keeper vault record.</summary>
    public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public KeeperCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, CredentialResolverConnectionType.Keeper, SvgNames.CredentialKeeper)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>LastPass vault account.</summary>
    public class LastPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public LastPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_LastPass, CredentialResolverConnectionType.LastPass, SvgNames.CredentialLastPass)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Passportal password.</summary>
    public class PassPortalCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PassPortalCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PassPortal, CredentialResolverConnectionType.PassPortal, SvgNames.CredentialPassPortal)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Entry of a Password Safe database.</summary>
    public class PasswordSafeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordSafeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PasswordSafe, CredentialResolverConnectionType.PasswordSafe, SvgNames.CredentialPasswordSafe)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Passwordstate password.</summary>
    public class PasswordstateCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordstateCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_Passwordstate, CredentialResolverConnectionType.Passwordstate, SvgNames.CredentialPasswordstate)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialPasswordstateResolver(credentialConnection);
    }

    /// <summary>Entry of a Password Vault Manager data source.</summary>
    public class PasswordVaultManagerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordVaultManagerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PasswordVaultManager, CredentialResolverConnectionType.PasswordVaultManager, SvgNames.CredentialPasswordVaultManager)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Pleasant Password Server entry.</summary>
    public class PleasantPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PleasantPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PleasantPasswordServer, CredentialResolverConnectionType.PleasantPasswordServer, SvgNames.CredentialPleasantPasswordServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialPleasantPasswordServerResolver(credentialConnection);
    }

    /// <summary>ManageEngine Password Manager Pro account.</summary>
    public class PMProCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PMProCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_PasswordManagerPro, CredentialResolverConnectionType.PasswordManagerPro, SvgNames.CredentialPasswordManagerPro)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialPMProResolver(credentialConnection);
    }

    /// <summary>1Password item.</summary>
    public class OnePasswordCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public OnePasswordCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_OnePassword, CredentialResolverConnectionType.OnePassword, SvgNames.CredentialOnePassword)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Thycotic Secret Server secret.</summary>
    public class SecretServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public SecretServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_SecretServer, CredentialResolverConnectionType.SecretServer, SvgNames.CredentialSecretServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialSecretServerResolver(credentialConnection);
    }

    /// <summary>TeamPass item.</summary>
    public class TeamPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TeamPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_TeamPass, CredentialResolverConnectionType.TeamPass, SvgNames.CredentialTeamPass)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialTeamPassResolver(credentialConnection);
    }

    /// <summary>True Key login.</summary>
    public class TrueKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TrueKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_TrueKey, CredentialResolverConnectionType.TrueKey, SvgNames.CredentialTrueKey)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Zoho Vault secret.</summary>
    public class ZohoVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ZohoVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_ZohoVault, CredentialResolverConnectionType.ZohoVault, SvgNames.CredentialZohoVault)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }

    /// <summary>Bitwarden vault item.</summary>
    public class BitwardenCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public BitwardenCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialType_Bitwarden, CredentialResolverConnectionType.Bitwarden, SvgNames.CredentialBitwarden)
        {
        }

        /// <summary>Resolves from what the entry itself holds (no client of this vault kind in this edition).</summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection) => new CredentialResolver(credentialConnection);
    }
}

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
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

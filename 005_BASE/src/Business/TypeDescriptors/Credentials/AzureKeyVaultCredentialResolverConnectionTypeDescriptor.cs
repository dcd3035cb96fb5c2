using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Azure Key Vault".</summary>
    public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category is left at the base default, Indirect.
        /// </summary>
        public AzureKeyVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AzureKeyVault, CredentialResolverConnectionType.AzureKeyVault, SvgNames.CredentialAzureKeyVault)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // No resolver class of its own: the plain CredentialResolver serves this kind.
            return new CredentialResolver(credentialConnection);
        }
    }
}

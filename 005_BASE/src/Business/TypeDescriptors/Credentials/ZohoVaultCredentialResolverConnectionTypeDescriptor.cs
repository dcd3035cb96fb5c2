/*
 * Describes the Zoho Vault credential kind with its display name, the ZohoVault type value and its
 * icon, without setting Category. CreateResolver wraps each entry in a
 * CredentialZohoVaultResolver, returned through the CredentialResolver type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Zoho Vault".</summary>
    public class ZohoVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ZohoVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ZohoVault, CredentialResolverConnectionType.ZohoVault, SvgNames.CredentialZohoVault)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialZohoVaultResolver(credentialConnection);
        }
    }
}

/*
 * Describes the private-key credential kind: display name, PrivateKey type value and icon go to
 * the base, and Category is set to Direct. CreateResolver builds a CredentialPrivateKeyResolver
 * over the entry, returned as a CredentialResolver so callers only see the base type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Private key".</summary>
    public class PrivateKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PrivateKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PrivateKey, CredentialResolverConnectionType.PrivateKey, SvgNames.CredentialPrivateKey)
        {
            this.Category = CredentialCategory.Direct;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialPrivateKeyResolver(credentialConnection);
        }
    }
}

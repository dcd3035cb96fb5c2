/*
 * Describes the Secret Server credential kind with its display name, the SecretServer type value
 * and its icon, leaving Category unset. CreateResolver wraps each entry in a
 * CredentialSecretServerResolver, handed back as a CredentialResolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Secret Server".</summary>
    public class SecretServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public SecretServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SecretServer, CredentialResolverConnectionType.SecretServer, SvgNames.CredentialSecretServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialSecretServerResolver(credentialConnection);
        }
    }
}

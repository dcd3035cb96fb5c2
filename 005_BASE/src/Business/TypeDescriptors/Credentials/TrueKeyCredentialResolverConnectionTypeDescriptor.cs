/*
 * Describes the True Key credential kind with its display name, the TrueKey type value and its
 * icon, without setting Category. CreateResolver wraps each entry in a CredentialTrueKeyResolver,
 * returned through the CredentialResolver type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "True Key".</summary>
    public class TrueKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TrueKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_TrueKey, CredentialResolverConnectionType.TrueKey, SvgNames.CredentialTrueKey)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialTrueKeyResolver(credentialConnection);
        }
    }
}

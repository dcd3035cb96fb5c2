using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "LastPass".</summary>
    public class LastPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category stays Indirect, the base default.
        /// </summary>
        public LastPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_LastPass, CredentialResolverConnectionType.LastPass, SvgNames.CredentialLastPass)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // A new resolver for the given entry on every call; none is cached in the descriptor.
            return new CredentialLastPassResolver(credentialConnection);
        }
    }
}

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "OnePassword".</summary>
    public class OnePasswordCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category stays Indirect, the base default.
        /// </summary>
        public OnePasswordCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_OnePassword, CredentialResolverConnectionType.OnePassword, SvgNames.CredentialOnePassword)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // Returns a new resolver bound to the given entry on each call; the descriptor holds
            // none.
            return new CredentialOnePasswordResolver(credentialConnection);
        }
    }
}

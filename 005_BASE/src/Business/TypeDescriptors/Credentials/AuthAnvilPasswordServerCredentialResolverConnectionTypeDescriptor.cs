using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "AuthAnvil Password Server".</summary>
    public class AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category is left at the base default, Indirect.
        /// </summary>
        public AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AuthAnvilPasswordServer, CredentialResolverConnectionType.AuthAnvil, SvgNames.CredentialAuthAnvilPasswordServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // A new resolver per call, bound to the given entry; the descriptor keeps none.
            return new CredentialAuthAnvilPasswordResolver(credentialConnection);
        }
    }
}

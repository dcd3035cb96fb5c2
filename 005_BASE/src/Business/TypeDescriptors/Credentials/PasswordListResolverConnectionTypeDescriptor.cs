/*
 * Describes the password-list credential kind. Its display name, the MultiCredentials type value
 * and its icon go to the base constructor, and Category is set to Direct. CreateResolver gives
 * each entry of this kind a plain CredentialResolver built over that entry.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Password list".</summary>
    public class PasswordListResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordListResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordList, CredentialResolverConnectionType.MultiCredentials, SvgNames.CredentialPasswordList)
        {
            this.Category = CredentialCategory.Direct;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialResolver(credentialConnection);
        }
    }
}

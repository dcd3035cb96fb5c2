/*
 * Describes the Password Safe credential kind with its display name, the PasswordSafe type value
 * and its icon. Unlike the password-list and private-key kinds, it never sets Category.
 * CreateResolver gives each entry a plain CredentialResolver built over it.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Password Safe".</summary>
    public class PasswordSafeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordSafeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordSafe, CredentialResolverConnectionType.PasswordSafe, SvgNames.CredentialPasswordSafe)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialResolver(credentialConnection);
        }
    }
}

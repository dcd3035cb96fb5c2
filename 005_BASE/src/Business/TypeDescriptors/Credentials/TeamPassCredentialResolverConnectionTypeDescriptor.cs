/*
 * Describes the TeamPass credential kind with its display name, the TeamPass type value and its
 * icon, without setting Category. CreateResolver wraps each entry in a CredentialTeamPassResolver,
 * returned through the CredentialResolver type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "TeamPass".</summary>
    public class TeamPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TeamPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_TeamPass, CredentialResolverConnectionType.TeamPass, SvgNames.CredentialTeamPass)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialTeamPassResolver(credentialConnection);
        }
    }
}

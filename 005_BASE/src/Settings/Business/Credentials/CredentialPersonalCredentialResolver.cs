/*
 * Resolves credentials by following an owner's link to a personal connection found through
 * PrivateConnectionService. Execute picks the link that matches the destination and clones the
 * entry it finds. A data entry is read directly; any other entry is handed to
 * CredentialTypeManager, which resolves it with the same mode and destination, and its results are
 * copied here. In both cases the resolved password is then passed to SetAsForeignPassword with the
 * clone as its source.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialPersonalCredentialResolver : CredentialResolver
	{
		public CredentialPersonalCredentialResolver(CredentialsConnection credentialsConnection)
			: base(credentialsConnection)
		{
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			Connection privateCredential;

			// Gateway, Vpn, Tools and DataEntry each have their own personal connection ID on the
			// owner; every other destination uses the owner's top-level ID.
			if (destination == CredentialRepositoryDestination.Gateway)
			{
				privateCredential = PrivateConnectionService.FindConnection(owner.RDP.GatewayPersonalConnectionID);
			}
			else if (destination == CredentialRepositoryDestination.Vpn)
			{
				privateCredential = PrivateConnectionService.FindConnection(owner.VPN.PersonalConnectionID);
			}
			else if (destination == CredentialRepositoryDestination.Tools)
			{
				privateCredential = PrivateConnectionService.FindConnection(owner.Tools.PersonalConnectionID);
			}
            else if (destination == CredentialRepositoryDestination.DataEntry)
            {
                privateCredential = PrivateConnectionService.FindConnection(owner.DataEntry.PersonalConnectionID);
            }
			else
			{
				privateCredential = PrivateConnectionService.FindConnection(owner.PersonalConnectionID);
			}

			if (privateCredential == null)
			{
				// When no personal entry is found, true is returned and the user name, domain and
				// password stay unset.
				return true;
			}

			// Resolution works on Clone(true, true) of the found entry, and that clone is also
			// what SetAsForeignPassword records as the source.
			privateCredential = privateCredential.Clone(true, true);

			if (privateCredential.ConnectionType == ConnectionType.DataEntry)
			{
				var result = ResolveDataEntry(privateCredential);

				SetAsForeignPassword(privateCredential);

				return result;
			}

            // The nested resolve runs with this resolver's mode and the same owner and
            // destination. A null result means it failed and is reported as false.
            var credResolver = CredentialTypeManager.ResolveCredentials(privateCredential, owner, destination, this.CredentialResolveMode, true);

			if (credResolver == null)
			{
				return false;
			}

            this.UserName = credResolver.UserName;
            this.Domain = credResolver.Domain;
            this.Password = credResolver.Password;
            this.AssociatedEmail = credResolver.AssociatedEmail;
            this.UPN = credResolver.UPN;

			SetAsForeignPassword(privateCredential);

			return true;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			Connection privateCredential;

			// Here the choice depends on the connection's type rather than on a destination: a
			// data entry uses its DataEntry personal ID, and every other type uses the top-level
			// ID.
			if (connection.ConnectionType == ConnectionType.DataEntry)
			{
				privateCredential = PrivateConnectionService.FindConnection(connection.DataEntry.PersonalConnectionID);
			}
			else
			{
				privateCredential = PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
			}

			if (privateCredential == null)
			{
				return false;
			}

			return ConnectionTypeService.GetHostHasPromptForCredentials(privateCredential);
		}
	}
}

/*
 * Resolves a user name and password through TeamPassService, either from a selection dialog or
 * from a stored account ID. InjectDynamicValue stores an account ID and turns off the list prompt,
 * so that Execute takes the stored path.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using TeamPassService = Daldevel.RemoteDesktopManager.Kernel.TeamPassService;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialTeamPassResolver : CredentialResolver
	{
        public CredentialTeamPassResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			CredentialsConnection credential = credConnection.Credentials;

			// The dialog path needs Image mode and uses the user's personal API key when the entry
			// says so. A cancelled dialog leaves the values unset, and the method still returns
			// true.
			if (credential.TeamPassAlwaysPromptWithList)
			{
				if (this.CredentialResolveMode != CredentialResolveMode.Image)
				{
					return false;
				}

				var apiKey = credential.TeamPassUsePersonalCredential ? DataSourceService.UserSettings.TeamPassApiKey : credential.TeamPassApiKey;
				var resp = UIService.ShowTeamPassCredentialsSelection(credential.TeamPassHost, apiKey, credential.TeamPassUsername, credential.TeamPassUsePersonalCredential);
				if (!resp.Cancel)
				{
                    this.UserName = resp.Login;
                    this.Password = resp.Password;
				}
			}
			else
			{
				// The stored path uses the entry's own API key and reads the user name and
				// password from row 0, columns 0 and 1, of the returned item.
				var item = TeamPassService.GetItem(credential.TeamPassHost, credential.TeamPassApiKey, credential.TeamPassAccountID);
                this.UserName = item[0, 0];
                this.Password = item[0, 1];
			}

			return true;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
			{
				return;
			}

			credentialConnection.TeamPassAccountID = credentialDynamicValue;
			credentialConnection.TeamPassAlwaysPromptWithList = false;
		}
	}
}

/*
 * Resolves the domain, user name and password through a PasswordstateReader built on the
 * credential entry. Execute checks the server settings first. Where the reader asks for it, the
 * user picks a password list and then a password, and the chosen IDs are stored on the credential
 * before the entry is read. The resolver is always created in Image mode. InjectDynamicValue fills
 * both IDs from a 'listID|passwordID' value and turns prompting off.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordstateResolver : CredentialResolver
	{
        public CredentialPasswordstateResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Image)
        {
        }

        /// <summary>
        /// Returns the ID that the UI service gives back for the picked entry; Execute stores it
        /// straight into the credential.
        /// </summary>
        public static int PromptForPassword(CredentialsConnection credential)
		{
			return UIService.ShowSelectPasswordstatePasswordEntry(credential, false);
		}

		public static int PromptForPasswordList(CredentialsConnection credential)
		{
			return UIService.ShowSelectPasswordstatePasswordListEntry(credential, false);
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			CredentialsConnection credential = credConnection.Credentials;
            // The reader is disposed when the block ends, including on each early return.
            using (var reader = new PasswordstateReader(credential))
            {
                // A web URL is always required. The API key is required only when
                // ApiModeRequiresKey says so, which is the Modern mode.
                if (string.IsNullOrEmpty(credential.PasswordstateWebUrl) || (string.IsNullOrEmpty(credential.PasswordstateAPIKey) && ApiModeRequiresKey(credential.PasswordstateAPIMode)))
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToConnectToPasswordstateServerPleaseVerifySettingsAndTryAgain, false);
                    return false;
                }

                if (reader.PromptForPasswordList)
			    {
				    credential.PasswordstatePasswordListID = PromptForPasswordList(credential);
				    // The reader's flag is checked again after the new ID is stored. If it still
				    // calls for a prompt, resolution stops with false.
				    if (reader.PromptForPasswordList)
				    {
					    return false;
				    }

				    // Choosing a list resets the password ID to -1 before the password step.
				    credential.PasswordstatePasswordID = -1;
			    }

			    if (reader.PromptForPassword)
			    {
				    credential.PasswordstatePasswordID = PromptForPassword(credential);
				    if (reader.PromptForPassword)
				    {
					    return false;
				    }
			    }

			    var password = reader.GetPassword();

			    if (password == null)
			    {
				    return false;
			    }

			    // GenericField1 of the entry supplies the domain.
			    this.Domain = password.GenericField1;
			    this.UserName = password.Username;
			    this.Password = StringUtils.FromSecureString(password.SecurePassword);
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

			string[] splitted = credentialDynamicValue.Split('|');

			if (splitted.Length != 2)
			{
				return;
			}

			int result;

			// Each half must parse as an int. For example, '12|abc' sets the list ID to 12 but
			// returns before the password ID and the prompt flag are changed.
			if (!int.TryParse(splitted[0], out result))
			{
				return;
			}

			credentialConnection.PasswordstatePasswordListID = result;

			if (!int.TryParse(splitted[1], out result))
			{
				return;
			}

			credentialConnection.PasswordstatePasswordID = result;

			credentialConnection.PromptForCredential = false;
		}

        bool ApiModeRequiresKey(PasswordStateApiMode apiMode)
        {
            return apiMode == PasswordStateApiMode.Modern;
        }
	}
}

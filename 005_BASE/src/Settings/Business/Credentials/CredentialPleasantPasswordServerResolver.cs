/*
 * Resolves a user name and password through a PleasantPasswordServerReader built on the credential
 * entry. Execute first makes sure a credential ID is known. When the ID is missing or prompting is
 * requested, it asks the user to pick one, which is allowed only in Image mode. It then reads the
 * password and the credential record for that ID in two separate calls. InjectDynamicValue sets
 * the ID directly and turns prompting off.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PassMan.Client.ServiceModels;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPleasantPasswordServerResolver : CredentialResolver
    {
        public CredentialPleasantPasswordServerResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Image)
        {
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, otherwise the chosen entry's ID.
        /// </summary>
        public static string PromptForCredential(CredentialsConnection credential)
        {
            var result = UIService.ShowSelectPleasantPasswordServerEntry(credential);

            return result.Canceled ? null : result.ID;
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credential = credConnection.Credentials;

			using (var reader = new PleasantPasswordServerReader(credential))
			{
                // A null Uri from the reader is reported as bad server settings. ShowErrorMessage
                // stays silent in RestApi mode.
                if (reader.Uri == null)
                {
                    this.ShowErrorMessage(MsgResources.UnableToConnectToPleasantPasswordServerPleaseVerifySettingsAndTryAgain);
                    return false;
                }

                // An empty stored ID forces the picker even when prompting is off. Outside Image
                // mode this path ends with false.
                if (credential.PromptForCredential || string.IsNullOrEmpty(credential.PleasantPasswordServerCredentialID))
				{
                    if (this.CredentialResolveMode != CredentialResolveMode.Image)
                    {
                        return false;
                    }

                    // A cancelled picker stores null here, and that null is what the password
                    // lookup then receives.
                    credential.PleasantPasswordServerCredentialID = PromptForCredential(credential);
                }

				var password = reader.GetCredentialPassword(credential.PleasantPasswordServerCredentialID);

				if (password == null)
				{
					return false;
				}

				// Both the password and the user name lookups must return a value, or resolution
				// fails.
				SCredential pleasantCred = reader.GetCredential(credential.PleasantPasswordServerCredentialID);

				if (pleasantCred == null)
				{
					return false;
				}

				this.UserName = pleasantCred.Username;
				this.Password = password;
			}

			return true;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credentialDynamicValue =  GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
			{
				return;
			}

			// The whole dynamic value is used as the ID, without any parsing.
			credentialConnection.PleasantPasswordServerCredentialID = credentialDynamicValue;

			credentialConnection.PromptForCredential = false;
		}
	}
}

/*
 * Resolves a user name and password through PMProService for a credential entry. Execute first
 * settles on an auth token, taken either from the user settings' token list or from the locally
 * stored token. It writes that token back into the credential and, when prompting is on, lets the
 * user pick a resource and account. It then asks PMProService for the account name and password.
 * InjectDynamicValue presets the resource and account IDs and turns prompting off, and
 * HasPromptForCredentials reports false whenever the connection carries such a dynamic value.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using PMProService = Daldevel.RemoteDesktopManager.Kernel.PMProService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPMProResolver : CredentialResolver
	{
        public CredentialPMProResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			CredentialsConnection credential = credConnection.Credentials;
			string token;
			// In token-only mode a single configured token is used directly. Several tokens need
			// an interactive pick, which is allowed only in Image mode. No tokens at all ends
			// resolution with false.
			if (credential.HostCredentialSource == CredentialHostResolvingSource.TokenOnly)
			{
				var tokens = DataSourceService.UserSettings.PMProTokenArray;
				if (tokens.Length == 1)
				{
					token = tokens[0].Token;
				}
				else if (tokens.Length > 1)
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Image)
					{
						return false;
					}

					var resp = UIService.ShowSelectPMProAccount();
					if (resp == null)
					{
						return false;
					}

					// A selection without a token leaves token null, and the null check below then
					// returns false.
					token = resp.Token?.Token;
				}
				else
				{
					return false;
				}
			}
			else
			{
				token = PMProService.ResolveLocalToken(credential.PMProAuthToken);
			}

			if (token == null)
			{
				return false;
			}

			// The token is stored on the credential before the lookups, since GetAccountName and
			// GetPassword are given only the credential.
			credential.PMProAuthToken = token;

			if (credential.PromptForCredential)
			{
                if (this.CredentialResolveMode != CredentialResolveMode.Image)
                {
                    return false;
                }

                var resp = UIService.ShowSelectPMProEntry(credential);
				if (resp.Canceled)
				{
					return false;
				}

				// The picked entry overwrites all four resource and account fields, including any
				// IDs injected earlier.
				credential.PMProResourceName = resp.ResourceName;
				credential.PMProResourceID = resp.ResourceID;
				credential.PMProAccountName = resp.AccountName;
				credential.PMProAccountID = resp.AccountID;
			}

			var userName = PMProService.GetAccountName(credential);

			if (string.IsNullOrEmpty(userName))
			{
				return false;
			}

			var password = PMProService.GetPassword(credential);

			if (string.IsNullOrEmpty(password))
			{
				return false;
			}

            // The domain is set to an empty string; only the user name and password come from the
            // service.
            this.UserName = userName;
            this.Domain = String.Empty;
            this.Password = password;

			return true;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
			{
				return false;
			}

			return credentialsConnection.PromptForCredential;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
			{
				return;
			}

			// The value must be exactly 'resourceID.accountID'. For example, 'r1.a2' gives
			// resource r1 and account a2, while 'a.b.c' splits into three parts and is ignored.
			if (credentialDynamicValue.Split('.').Length != 2)
			{
				return;
			}

			credentialConnection.PMProResourceID = credentialDynamicValue.Split('.')[0];
			credentialConnection.PMProAccountID = credentialDynamicValue.Split('.')[1];

			// With prompting cleared, Execute skips the entry picker and uses the injected IDs.
			credentialConnection.PromptForCredential = false;
		}
	}
}

/*
 * Resolves a user name and password from an account held in StickyPasswordService. Execute obtains
 * the master password, optionally from a login prompt, and initializes the service with it. It
 * then takes an account ID and a credential user name, either from a selection dialog or from the
 * entry. The result is the first credential of that account whose user name matches. Any exception
 * is logged and reported as a generic error. InjectDynamicValue presets the account and user name
 * from an 'id||user' value and turns the list prompt off.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.StickyPassword;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialStickyPasswordResolver : CredentialResolver
	{
        public CredentialStickyPasswordResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			try
			{
				CredentialsConnection credential = credConnection.Credentials;
				var password = credential.StickyPasswordPassword;
				long accountId;
				string accountUsername;

				// A prompted password replaces the stored one for this call only; it is not
				// written back to the entry.
				if (credential.StickyPasswordAlwaysPromptForPassword)
				{
					var resp = UIService.ShowStickyPasswordLogin();
					if (resp.Canceled) return false;
					password = resp.Password;
				}

				// Initialization must succeed before GetAccounts and GetAccount are called below.
				if (!StickyPasswordService.Initialize(credential.StickyPasswordUsername, password))
				{
					return false;
				}

				if (credential.StickyPasswordAlwaysPromptWithList)
				{
					// The list may be shown only in Image mode; the login prompt above has no such
					// mode check.
					if (this.CredentialResolveMode != CredentialResolveMode.Image)
					{
						return false;
					}

					var resp = UIService.ShowSelectStickyPasswordEntry(credential.StickyPasswordUsername, password, StickyPasswordService.GetAccounts(), credential.StickyPasswordAccountName);
					if (resp.Canceled) return false;

					accountId = resp.AccountId;
					accountUsername = resp.CredentialUsername;
				}
				else
				{
					accountId = credential.StickyPasswordAccountId;
					accountUsername = credential.StickyPasswordCredentialUsername;
				}

				var account = StickyPasswordService.GetAccount(accountId);

				if (account == null)
				{
					return false;
				}

				// User names are compared with ==, which is exact and case-sensitive; with no
				// match the method returns false.
				foreach (PasswordManagerAccess.StickyPassword.Credentials credentials in account.Credentials)
				{
					if (credentials.Username == accountUsername)
					{
                        this.UserName = credentials.Username;
                        this.Password = credentials.Password;
						return true;
					}
				}

				return false;
			}
			catch (Exception e)
			{
				this.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);

				LogManager.LogSilentErrorWithoutErrorHandling(e);
			}

			return false;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

			// A dynamic value on the connection means the entry is preselected, so no prompt is
			// reported; otherwise either prompt flag counts.
			return credentialsConnection.StickyPasswordAlwaysPromptForPassword || credentialsConnection.StickyPasswordAlwaysPromptWithList;
		}

		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credentialDynamicValue = GetCredentialDynamicValue(owner, destination);

			if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
			{
				return;
			}

			// The value is split on the two-character separator '||'. For example, '42||admin'
			// gives account 42 and user admin, while a value with extra separators is ignored.
			var item = credentialDynamicValue.Split(new string[] { "||" }, StringSplitOptions.None);

			if (item.Count() != 2)
			{
				return;
			}

			var id = item[0];
			var user = item[1];

			// Convert.ToInt64 throws a FormatException on a non-numeric id, before either field is
			// set.
			credentialConnection.StickyPasswordAccountId = Convert.ToInt64(id);
			credentialConnection.StickyPasswordCredentialUsername = user;

			// Only the list prompt is cleared; the password prompt flag keeps its value.
			credentialConnection.StickyPasswordAlwaysPromptWithList = false;
		}

	}
}

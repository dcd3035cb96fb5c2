/*
 * Resolves credentials through a SecretServerReader, either as a user name, domain and password or
 * as a private key pushed into the owner. Execute needs a connected proxy, then settles the secret
 * ID in priority order: an expanded name filter first, then the stored ID, then an interactive
 * pick in Image mode. It fetches the secret, reports any error the result carries, and fills the
 * resolver according to the credential's mode. InjectDynamicValue stores a secret ID and clears
 * the prompt flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialSecretServerResolver : CredentialResolver
	{
        public CredentialSecretServerResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
            // None mode returns false before any connection is attempted.
            if (this.CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }

			CredentialsConnection credential = credConnection.Credentials;
			string secretId;
			string filter;

			using (var reader = new SecretServerReader(credential))
			{
				if (!reader.Proxy.IsConnected)
				{
					return false;
				}

				secretId = credential.SecretServerSecretId;
				// Variables in the filter are expanded first, so a filter that expands to an empty
				// string behaves as no filter.
				filter = VariableManager.ExpandVariables(credential.SecretServerFilter);

				// A stored ID is checked for existence only when no filter is set, because a
				// filter replaces that ID below.
				if (string.IsNullOrEmpty(filter) && !string.IsNullOrEmpty(credential.SecretServerSecretId))
				{
					if (!reader.Proxy.IsSecretIdExists(credential.SecretServerSecretId))
					{
						UIService.ShowErrorMessage(MsgResources.CredentialNotFound, false);
						return false;
					}
				}

				if (!string.IsNullOrEmpty(filter))
				{
					// The filter overrides any stored ID: the secret is looked up by name, and
					// that secret's ID is used instead.
					secretId = reader.Proxy.GetIDByName(filter);

					if (string.IsNullOrEmpty(secretId))
					{
						UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindSecretNameX, filter), false);
						return false;
					}
				}

				// With neither a filter nor a stored ID, the picker may be shown only in Image
				// mode. A cancelled pick gives null, which ends with false.
				if (string.IsNullOrEmpty(filter) && string.IsNullOrEmpty(credential.SecretServerSecretId))
				{
                    if (this.CredentialResolveMode != CredentialResolveMode.Image)
                    {
                        return false;
                    }

					secretId = GetSecretID(credential, reader);

					if (string.IsNullOrEmpty(secretId))
					{
						return false;
					}
				}

				var credResult = reader.Proxy.GetCredentials(secretId);

				if (credResult == null)
				{
					return false;
				}

				// An error message in the result is logged and shown, and no values are filled in.
				if (!string.IsNullOrEmpty(credResult.ErrorMessage))
				{
                    LogManager.LogSilentError($"SecretServer returned error {credResult.ErrorMessage}", true);
					UIService.ShowErrorMessage(credResult.ErrorMessage, false);
					return false;
				}

                // In PrivateKey mode the secret's key and passphrase go into the owner, and the
                // passphrase prompt is turned off.
                if (credential.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey)
                {
                    var descriptor = ConnectionTypeService.Find(owner);

                    // should not happen
                    if (descriptor == null || !descriptor.SupportPrivateKey)
                    {
                        return false;
                    }

                    var dataPrivateKey = new DataPrivateKey();
                    dataPrivateKey.PrivateKeyData = credResult.PrivateKey;
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.Data;
                    dataPrivateKey.PrivateKeyPassPhrase = credResult.PrivateKeyPassword;
                    dataPrivateKey.PrivateKeyPromptForPassPhrase = false;

                    // Connection types not listed here get no key, even when their descriptor
                    // supports one.
                    switch (owner.ConnectionType)
                    {
                        case ConnectionType.SSHShell:
                        case ConnectionType.Mosh:
                        case ConnectionType.SFTP:
                            owner.Terminal.SetPrivateKey(dataPrivateKey);
                            break;
                        case ConnectionType.FTP:
                        case ConnectionType.SFTPScript:
                            owner.Ftp.SetPrivateKey(dataPrivateKey);
                            break;
                        case ConnectionType.PuTTY:
                            owner.Putty.SetPrivateKey(dataPrivateKey);
                            break;
                        case ConnectionType.SCP:
                            owner.Scp.SetPrivateKey(dataPrivateKey);
                            break;
                        case ConnectionType.WebDav:
                            owner.WebDav.SetPrivateKey(dataPrivateKey);
                            break;
                    }

                    // Values set on the credential for private key mode take precedence. An empty
                    // user name or domain falls back to the secret's own, while the password comes
                    // only from the credential.
                    this.UserName = string.IsNullOrEmpty(credential.SecretServerPrivateKeyModeUsername) ? credResult.Username : credential.SecretServerPrivateKeyModeUsername;
                    this.Domain = string.IsNullOrEmpty(credential.SecretServerPrivateKeyModeDomain) ? credResult.Domain : credential.SecretServerPrivateKeyModeDomain;
                    this.Password = credential.SecretServerPrivateKeyModePassword;
                }
                else // Credential
                {
                    this.UserName = credResult.Username;
                    string domain = credResult.Domain;

                    // With trimming on, only the part before the first dot is kept; for example,
                    // 'host.corp.local' becomes 'host'.
                    if (!string.IsNullOrEmpty(domain) && credential.SecretServerTrimMachineDomainAfterFirstDot)
                    {
                        domain = domain.Split('.')[0];
                    }

                    this.Domain = domain;
                    this.Password = credResult.Password;
                }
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

			credentialConnection.SecretServerSecretId = credentialDynamicValue;

			credentialConnection.PromptForCredential = false;
		}

		private string GetSecretID(CredentialsConnection credentialConnection, SecretServerReader reader)
		{
			var entry = UIService.ShowSelectSecretServerEntry(credentialConnection, reader);

			// A cancelled picker returns null, which Execute turns into false.
			return entry == null ? null : entry.SecretId.ToString();
		}
	}
}

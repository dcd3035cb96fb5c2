/*
 * Supplies the override user name and password from a credential entry. When the owner's
 * connection type supports private keys, it also pushes the credential's private key into the
 * owner's matching settings section. Execute always returns true, and HasPromptForCredentials
 * always returns false.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialPrivateKeyResolver : CredentialResolver
	{
        public CredentialPrivateKeyResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			CredentialsConnection credential = credConnection.Credentials;
            this.UserName = credential.PrivateKeyOverrideUsername;
            this.Password = credential.PrivateKeyOverridePassword;

			// A connection type with no descriptor, or without private key support, still gets the
			// override user name and password but no key.
			var supported = ConnectionTypeService.Find(owner);

			if (supported != null && supported.SupportPrivateKey)
			{
				// Connection types not listed here leave the owner's key untouched, even when
				// their descriptor reports support.
				switch (owner.ConnectionType)
				{
					case ConnectionType.Mosh:
					case ConnectionType.SSHShell:
					case ConnectionType.SFTP:
						owner.Terminal.SetPrivateKey(credential.ToPrivateKey());
						break;
					case ConnectionType.FTP:
					case ConnectionType.SFTPScript:
						owner.Ftp.SetPrivateKey(credential.ToPrivateKey());
						break;
					case ConnectionType.PuTTY:
						owner.Putty.SetPrivateKey(credential.ToPrivateKey());
						break;
					case ConnectionType.SCP:
						owner.Scp.SetPrivateKey(credential.ToPrivateKey());
						break;
                    case ConnectionType.WebDav:
                        owner.WebDav.SetPrivateKey(credential.ToPrivateKey());
                        break;
                }
			}

			return true;
		}

		public override bool HasPromptForCredentials(Connection connection)
		{
			return false;
		}
	}
}

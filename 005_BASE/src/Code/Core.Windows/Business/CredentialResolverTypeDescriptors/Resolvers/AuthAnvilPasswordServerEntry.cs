/*
 * Holds a vault name, password name, private flag and password identifier, each settable after
 * construction.
 */
namespace Daldevel.RemoteDesktopManager.Business.CredentialResolverTypeDescriptors.Resolvers
{
	/// <summary>
	/// The constructor assigns its four arguments to the matching properties unchanged.
	/// </summary>
	public class AuthAnvilPasswordServerEntry
	{
		public AuthAnvilPasswordServerEntry(string vaultName, string passwordName, bool privatePassword, System.Guid passwordGuid)
		{
			this.VaultName = vaultName;
			this.PasswordName = passwordName;
			this.PrivatePassword = privatePassword;
			this.PasswordGuid = passwordGuid;
		}

		public System.Guid PasswordGuid { get; set; }

		public string PasswordName { get; set; }

		public bool PrivatePassword { get; set; }

		public string VaultName { get; set; }
	}
}

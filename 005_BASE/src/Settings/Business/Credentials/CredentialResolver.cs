/*
 * Base resolver holding the user name, domain, password and related values produced when a
 * credential entry is resolved for an owner and destination. Subclasses override Execute to fill
 * these values from their own source, while the base Execute reads them from the entry itself and
 * prompts for a password when asked. GetCredentialDynamicValue lets a per-owner value preselect an
 * entry through InjectDynamicValue. SetAsForeignPassword tags the resolved password with its
 * source repository and connection. The message helpers show nothing in RestApi mode.
 */
using Newtonsoft.Json;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Kernel;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialResolver
	{
        /// <summary>
        /// Backing store for Password; values are converted to and from SecureString on each set
        /// and get.
        /// </summary>
        SecureString password;

		/// <summary>
		/// The mode defaults to Image, and all three Can flags start as true; nothing in this class
		/// changes the flags afterwards.
		/// </summary>
		public CredentialResolver(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Image)
        {
			this.credentialsConnection = credentialsConnection;
			this.CredentialResolveMode = credentialResolveMode;
		    this.CanUseInsecure = true;
		    this.CanViewPassword = true;
		    this.CanUsePassword = true;
		}

		// Properties

		public string AssociatedEmail { get; protected set; }

		public bool CanUseInsecure { get; set; }

		public bool CanUsePassword { get; set; }

		public bool CanViewPassword { get; set; }

        public CredentialResolveMode CredentialResolveMode { get; set; }

		/// <summary>
		/// The entry this resolver was built for; the HasPromptForCredentials overrides read their
		/// prompt flags from it.
		/// </summary>
		public CredentialsConnection credentialsConnection { get; protected set; }

		public DataPrivateKey DataPrivateKey { get; set; }

		public string Description { get; protected set; }

		public string Domain { get; protected set; }

		/// <summary>
		/// Reads and writes go through StringUtils' SecureString conversion, so only the
		/// SecureString is kept in a field.
		/// </summary>
		public string Password
		{
			get
			{
				return StringUtils.FromSecureString(this.password);
			}

			protected set
			{
                this.password = StringUtils.ToSecureString(value);
			}
		}
        public string UPN { get; protected set; }
		public string UserName { get; protected set; }

		// Methods

		public virtual bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
		{
			var credential = credConnection.Credentials;
            this.UserName = credential.UserName;
            this.Domain = credential.Domain;
            this.AssociatedEmail = credConnection.MetaInformation.AssociatedEmail;
            this.UPN = credConnection.MetaInformation.UPN;

			var result = false;

			// The login dialog appears only for an entry set to prompt, with an owner, and for a
			// destination other than Document; otherwise the stored password is used.
			if (credential.PromptForPassword && destination != CredentialRepositoryDestination.Document && owner != null)
			{
				// The dialog is prefilled with the stored user name and domain and an empty
				// password.
				var loginDialog = UIService.ShowUserLogin(UserName, Domain, "");
				if (loginDialog.Cancel) return false;
                this.UserName = loginDialog.UserName;
				this.Domain = loginDialog.Domain;
				this.Password = loginDialog.Password;

				result = true;
			}
			else
			{
				this.Password = credential.Password;
				result = true;
			}

			// Both branches that reach this point set result to true, so SetAsForeignPassword runs
			// whenever the method returns true.
			if (result)
			{
				SetAsForeignPassword(credConnection);
			}

			return result;
		}

		public virtual bool HasPromptForCredentials(Connection connection)
		{
			return false;
		}

		public virtual void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
		}

		public void SetAsForeignPassword(Connection resolvedConnection)
		{
			if (resolvedConnection == null)
			{
				return;
			}

			// There is nothing to tag when no password was resolved or when the current data
			// source does not require sensitive properties to be resolved.
			if (string.IsNullOrEmpty(this.Password))
			{
				return;
			}

            if (!DataSourceService.GetCurrentDataSource().MustResolveSensitiveProperties)
            {
                return;
            }

			// The password text is loaded as a sensitive property; if that yields type None, the
			// password is left as it is.
			var sensitiveProp = Connection.LoadSensitivePropertyFromValue(this.Password);

			if (sensitiveProp.Type == SensitivePropertyType.None)
			{
				return;
			}

			// The source IDs are attached, and Password then holds the property as compact JSON
			// instead of the raw value.
			sensitiveProp.SourceRepositoryId = resolvedConnection.RepositoryID;
			sensitiveProp.SourceConnectionId = resolvedConnection.ID.ToString();

			this.Password = JsonManager.SaveObjectToString(sensitiveProp, Formatting.None);
		}

		public global::RemoteDesktopManager.AddOn.CredentialInfo ToCredentialInfo()
		{
			return new global::RemoteDesktopManager.AddOn.CredentialInfo
			{
				UserName = UserName,
				Password = Password,
				Domain = Domain,
                Description = Description
			};
		}

		/// <summary>
		/// Maps a destination to the owner's matching dynamic value. Tools and any other unlisted
		/// destination, as well as a null owner, give an empty string, and every InjectDynamicValue
		/// shown here treats an empty string as nothing to inject.
		/// </summary>
		protected static string GetCredentialDynamicValue(Connection owner, CredentialRepositoryDestination destination)
		{
			if (owner == null)
			{
				return string.Empty;
			}

			switch (destination)
			{
				case CredentialRepositoryDestination.Host:
					return owner.CredentialDynamicValue;
				case CredentialRepositoryDestination.Vpn:
					return owner.VPN.CredentialDynamicValue;

				case CredentialRepositoryDestination.DataEntry:
					return owner.DataEntry.CredentialDynamicValue;
				case CredentialRepositoryDestination.Gateway:
					return owner.RDP.GatewayCredentialDynamicValue;
				default:
					return string.Empty;
			}
		}

		protected bool ResolveDataEntry(Connection defaultCredentials)
		{
            // Only data entries that carry the Credential type are read; any other kind returns
            // false and leaves the values unchanged.
            if (!defaultCredentials.DataEntry.HasType(DataEntryConnectionType.Credential))
            {
                return false;
            }

            UserName = defaultCredentials.DataEntry.UserName;
			Domain = defaultCredentials.DataEntry.Domain;
            Password = defaultCredentials.DataEntry.Password;
            AssociatedEmail = defaultCredentials.MetaInformation.AssociatedEmail;
            UPN = defaultCredentials.MetaInformation.UPN;

			return true;
		}

		protected void ShowErrorMessage(string message)
		{
            // In RestApi mode all three message helpers return without showing anything.
            if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
            {
                return;
            }

			UIService.ShowErrorMessage(message, false);
		}

		protected void ShowMessage(string message)
		{
			if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
			{
				return;
			}

			UIService.ShowMessage(message);
		}

		protected void ShowWarningMessage(string message)
		{
            if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
            {
                return;
            }

			UIService.ShowWarningMessage(message, false);
		}
	}
}

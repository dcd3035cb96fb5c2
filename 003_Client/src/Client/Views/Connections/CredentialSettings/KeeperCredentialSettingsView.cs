/*
 * Edits a connection's Keeper credential settings in a Gtk notebook built from a Builder layout.
 * The constructor loads the connection's Credentials into the widgets, and Save copies them back,
 * blanking the password when the user chose to be asked for it each time. Browsing for a record
 * saves the form first and takes a username and password from either the user-wide settings or
 * this connection. It then lets the user pick a record, whose title and Uid are written to the
 * connection.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UI = Daldevel.RemoteDesktopManager.Kernel.UIService;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(KeeperCredentialResolverConnectionTypeDescriptor))]
	public class KeeperCredentialSettingsView : Notebook, ISettingPage
    {

		/// <summary>
		/// These fields are filled by builder.Autoconnect in the constructor from the layout
		/// objects of the same name, so they are null before that call.
		/// </summary>
		[Builder.Object] private readonly Button butHidePassword;
		[Builder.Object] private readonly Button butBrowseCredentials;
		[Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
		[Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
		[Builder.Object] private readonly CheckButton chkUseMyAccount;
		[Builder.Object] private readonly Entry txtCredentials;
		[Builder.Object] private readonly Entry txtEmail;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Image imgShowPassword;

		/// <summary>
		/// This is the connection being edited; Save and the browse handler write straight into its
		/// Credentials.
		/// </summary>
		private readonly Connection credentialsConnection;

		/// <summary>
		/// Chains to the private constructor with a Builder for this view's layout, so the base
		/// Notebook can wrap the layout's MainWidget handle.
		/// </summary>
		public KeeperCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.KeeperCredentialSettingsView")){}

		private KeeperCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
			// Autoconnect must run before anything else touches the widget fields below, because
			// it is what assigns them.
			builder.Autoconnect(this);
            BuilderHelper.Translate(this);
			this.credentialsConnection = credentialsConnection;
			// Starts with the view icon to match the masked password; TogglePasswordVisibility
			// swaps it to the lock icon while the text is shown.
			imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
			LoadSettings(credentialsConnection);
		}

		/// <summary>
		/// Returns true in every case, because CommitChanges does.
		/// </summary>
		public bool Save()
		{
			// When the password is asked for on each use, the entry is blanked so that an empty
			// KeeperPassword is what gets stored.
			if (chkAlwaysAskPassword.Active)
			{
				txtPassword.Text = string.Empty;;
			}

			return CommitChanges();
		}

		/// <summary>
		/// Copies the form back field by field without validation, so empty texts are stored as
		/// they are.
		/// </summary>
		private bool CommitChanges()
		{
			credentialsConnection.Credentials.KeeperUseMyAccountSettings = chkUseMyAccount.Active;
			credentialsConnection.Credentials.KeeperUsername = txtEmail.Text;
			credentialsConnection.Credentials.KeeperPassword = txtPassword.Text;
			credentialsConnection.Credentials.KeeperAlwaysPromptForPassword = chkAlwaysAskPassword.Active;
			credentialsConnection.Credentials.KeeperAccountName = txtCredentials.Text;
			credentialsConnection.Credentials.KeeperAlwaysPromptWithList = chkAlwaysPromptWithList.Active;
			return true;
		}

		/// <summary>
		/// Reads the same six Credentials properties that CommitChanges writes.
		/// </summary>
		private void LoadSettings(Connection connection)
		{
			
			chkUseMyAccount.Active = connection.Credentials.KeeperUseMyAccountSettings;
			txtEmail.Text = connection.Credentials.KeeperUsername;
			txtPassword.Text = connection.Credentials.KeeperPassword;
			chkAlwaysAskPassword.Active = connection.Credentials.KeeperAlwaysPromptForPassword;
			txtCredentials.Text = connection.Credentials.KeeperAccountName;
			chkAlwaysPromptWithList.Active = connection.Credentials.KeeperAlwaysPromptWithList;
		}

		private void OnBrowseCredentials(object sender, EventArgs args)
		{
            // Saves first so that the flags and username read below match what is currently on
            // screen.
            if (!Save())
            {
	            return;
            }

			string password = string.Empty;
			string username = string.Empty;

			// With my-account settings, the user-wide Keeper login is used. If either part of it
			// is empty, the settings dialog is shown, and cancelling that dialog ends the browse.
			if (credentialsConnection.Credentials.KeeperUseMyAccountSettings)
			{
				if (string.IsNullOrEmpty(DataSourceManager.UserSettings.KeeperUsername) || string.IsNullOrEmpty(DataSourceManager.UserSettings.KeeperPassword))
				{
					if (!UI.ShowKeeperMyAccountSettings())
					{
						return;
					}
				}

				username = DataSourceManager.UserSettings.KeeperUsername;
				password = DataSourceManager.UserSettings.KeeperPassword;
			}
			else
			{
				username = credentialsConnection.Credentials.KeeperUsername;
				// Otherwise the connection's own username is used, and the password is asked for
				// now when it is set to be prompted (Save has just blanked the stored one).
				if (credentialsConnection.Credentials.KeeperAlwaysPromptForPassword)
				{
					password = UI.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, ImageResources.DashboardKeeperLarge);
				}
				else
				{
					password = credentialsConnection.Credentials.KeeperPassword;
				}
			}

			// The current KeeperAccountId is passed in. On OK, the chosen record's Title becomes
			// the account name and its Uid the id, and the text box is refreshed.
			using (SelectKeeperCredentialsWindow window = new SelectKeeperCredentialsWindow(username, password, credentialsConnection.Credentials.KeeperAccountId))
			{
				if ((ResponseType) window.Run() == ResponseType.Ok)
				{
					credentialsConnection.Credentials.KeeperAccountName = window.KeeperRecordCredentials.Title;
					credentialsConnection.Credentials.KeeperAccountId = window.KeeperRecordCredentials.Uid;
					txtCredentials.Text = credentialsConnection.Credentials.KeeperAccountName;
				}

				// Destroy is called whatever the response was, before the using block disposes the
				// window.
				window.Destroy();
			}
		}

		/// <summary>
		/// Disables the password entry and its reveal button while the password is asked for on
		/// each use.
		/// </summary>
		private void OnAlwaysAskPassword(object sender, EventArgs args)
		{
			butHidePassword.Sensitive = txtPassword.Sensitive = !chkAlwaysAskPassword.Active;
		}

		private void OnAlwaysPromptList(object sender, EventArgs args)
		{
			butBrowseCredentials.Sensitive = txtCredentials.Sensitive = !chkAlwaysPromptWithList.Active;
		}

		/// <summary>
		/// Turning my-account settings on disables every per-connection widget, including both
		/// option checks; turning it off enables all of them at once.
		/// </summary>
		private void OnUseMyCredentials(object sender, EventArgs args)
		{
			txtEmail.Sensitive = !chkUseMyAccount.Active;
			butHidePassword.Sensitive = txtPassword.Sensitive = chkAlwaysAskPassword.Sensitive = !chkUseMyAccount.Active;
			butBrowseCredentials.Sensitive = txtCredentials.Sensitive = chkAlwaysPromptWithList.Sensitive = !chkUseMyAccount.Active;
		}

		/// <summary>
		/// Flips Visibility and sets the lock icon while the text is shown and the view icon while
		/// it is masked.
		/// </summary>
		private void TogglePasswordVisibility(object sender, EventArgs args)
		{
			if (txtPassword.Visibility)
			{
				imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall; 
				txtPassword.Visibility = false;
			}
			else
			{
				imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
				txtPassword.Visibility = true;
			}
		}
	}
}

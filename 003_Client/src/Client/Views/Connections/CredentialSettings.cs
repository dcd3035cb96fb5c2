/*
 * Two GTK settings pages edit a connection's stored credential options for two password-manager
 * credential sources. Each page is built from a named builder layout, copies the connection's
 * credential values into its widgets on construction, and writes them back only when Save is
 * called. Browse handlers open selection dialogs and keep the chosen entry in private fields and
 * widgets until the next Save. Toggle and combo handlers show, hide or disable the widgets grouped
 * in size groups.
 */
using System;
using System.IO;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
	/// <summary>
	/// Settings page for a credential source reached by host mode, email, master password and
	/// organization passphrase. The chosen entry is kept as two hidden ids plus four display rows
	/// in a read-only info table.
	/// </summary>
	[EditorForTypeDescriptor(typeof(PassPortalCredentialResolverConnectionTypeDescriptor))]
	public class PassPortalCredentialSettingsView : Grid, ISettingPage
	{
		/// <summary>
		/// The info store holds a label in column 0 and the editable value in column 1; the host
		/// combo store keeps its display text in column 0 and the enum value in column 1.
		/// </summary>
		private const int INFO_COLUMN_NAME = 0;
		private const int INFO_COLUMN_VALUE = 1;
		private const int COMBO_BOX_COLUMN_NAME = 0;
		private const int COMBO_BOX_COLUMN_VALUE = 1;

#pragma warning disable 649

		/// <summary>
		/// These fields are filled by builder.Autoconnect through the builder's object ids, not by
		/// assignment in this class, hence the suppressed unassigned-field warning.
		/// </summary>
		[Builder.Object] private readonly ComboBox cbHost;
		[Builder.Object] private readonly ListStore storeHost;
		[Builder.Object] private readonly ComboBox cbEndpoint;
		[Builder.Object] private readonly Entry txtUrl;
		[Builder.Object] private readonly Entry txtEmail;
		[Builder.Object] private readonly Entry txtMasterPassword;
		[Builder.Object] private readonly Entry txtPassphrase;
		[Builder.Object] private readonly CheckButton chkPromptPassphrase;
		[Builder.Object] private readonly TreeView treeInfo;
		[Builder.Object] private readonly ListStore storeInfo;
		[Builder.Object] private readonly CheckButton chkPromptList;
		[Builder.Object] private readonly SizeGroup sgEndPoint;
		[Builder.Object] private readonly SizeGroup sgUrl;
		[Builder.Object] private readonly SizeGroup sgPromptList;
		[Builder.Object] private readonly SizeGroup sgPromptPassphrase;

#pragma warning restore 649

		private readonly Connection connection;
		/// <summary>
		/// Row handles into storeInfo, captured when the rows are appended, so the properties below
		/// can read and write one row's value cell directly.
		/// </summary>
		private readonly TreeIter iterClient;
		private readonly TreeIter iterCredential;
		private readonly TreeIter iterUsername;
		private readonly TreeIter iterDescription;

		/// <summary>
		/// Hidden parts of the selected entry: they come from the connection or a browse result and
		/// are saved, but never shown.
		/// </summary>
		private string id;
		private string clientId;

		public PassPortalCredentialSettingsView( Connection connection ) : this( connection, BuilderHelper.CreateBuilder( "Views.Connections.CredentialSettings.PassPortalCredentialSettingsView" ) )
		{
		}

		/// <summary>
		/// Autoconnect must run before anything touches the widget fields, and the four info rows
		/// must exist before LoadSettings, because its property setters write into those rows.
		/// </summary>
		private PassPortalCredentialSettingsView( Connection connection, Builder builder ) : base( builder.GetObject( "MainWidget" ).Handle )
		{
			builder.Autoconnect( this );
			BuilderHelper.Translate( this );

			this.connection = connection;

			// Each visibility button toggles masking on its own entry; it is handed the connection
			// as well.
			var butPasswordVisibility = new PasswordVisibilityButton( builder.GetRawObject( "butPasswordVisibility" ), txtMasterPassword );
			butPasswordVisibility.Connection = this.connection;

			var butPassphraseVisibility = new PasswordVisibilityButton( builder.GetRawObject( "butPassphraseVisibility" ), txtPassphrase );
			butPassphraseVisibility.Connection = this.connection;

			iterClient = storeInfo.AppendValues( UIResources.lblClientName, string.Empty );
			iterCredential = storeInfo.AppendValues( UIResources.lblCredentialType, string.Empty );
			iterUsername = storeInfo.AppendValues( UIResources.lblUserName, string.Empty );
			iterDescription = storeInfo.AppendValues( UIResources.lblDescription, string.Empty );

			LoadSettings();
		}

		/// <summary>
		/// Each of these four properties reads or writes column 1 of one fixed info row, so the
		/// table doubles as storage for the selected entry.
		/// </summary>
		private string ClientName
		{
			get => (string) storeInfo.GetValue( iterClient, INFO_COLUMN_VALUE );
			set => storeInfo.SetValue( iterClient, INFO_COLUMN_VALUE, value );
		}

		private string CredentialType
		{
			get => (string) storeInfo.GetValue( iterCredential, INFO_COLUMN_VALUE );
			set => storeInfo.SetValue( iterCredential, INFO_COLUMN_VALUE, value );
		}

		private string Username
		{
			get => (string) storeInfo.GetValue( iterUsername, INFO_COLUMN_VALUE );
			set => storeInfo.SetValue( iterUsername, INFO_COLUMN_VALUE, value );
		}

		private string Description
		{
			get => (string) storeInfo.GetValue( iterDescription, INFO_COLUMN_VALUE );
			set => storeInfo.SetValue( iterDescription, INFO_COLUMN_VALUE, value );
		}

		/// <summary>
		/// Builds the server address from the host combo: the endpoint text becomes the subdomain
		/// of a fixed https host, the custom mode returns the URL entry as typed, and no selection
		/// or any other mode gives an empty string.
		/// </summary>
		private string Url
		{
			get
			{
				if( !cbHost.GetActiveIter( out var iter ) )
				{
					return string.Empty;
				}

				switch( (PassPortalHostMode) storeHost.GetValue( iter, COMBO_BOX_COLUMN_VALUE ) )
				{
					case PassPortalHostMode.TeamxConnectAddress: return $"https://{cbEndpoint.Entry.Text}.passportalmsp.com";
					case PassPortalHostMode.Custom: return txtUrl.Text;
					default: return string.Empty;
				}
			}
		}

		/// <summary>
		/// Checks run in order and the first failure shows its message and returns false, leaving
		/// the connection untouched; only when all pass are the fields written.
		/// </summary>
		public bool Save()
		{
			if( string.IsNullOrEmpty( txtEmail.Text ) )
			{
				UIManager.ShowErrorMessage( MsgResources.TheUserNameIsRequired );
				return false;
			}

			if( string.IsNullOrEmpty( txtMasterPassword.Text ) )
			{
				UIManager.ShowErrorMessage( MsgResources.ThePasswordIsRequired );
				return false;
			}

			// The passphrase may be empty only when it will be asked for at connect time.
			if( !chkPromptPassphrase.Active && string.IsNullOrEmpty( txtPassphrase.Text ) )
			{
				UIManager.ShowErrorMessage( MsgResources.TheOrganizationPassphraseIsRequired );
				return false;
			}

			// An entry counts as chosen if any hidden id or display row is non-empty; with none of
			// them and list prompting off, there is nothing to resolve.
			if( string.IsNullOrEmpty( id ) && string.IsNullOrEmpty( clientId ) && string.IsNullOrEmpty( ClientName ) && string.IsNullOrEmpty( Description ) && string.IsNullOrEmpty( Username ) && !chkPromptList.Active )
			{
				UIManager.ShowErrorMessage( MsgResources.APasswordMustBeSelected );
				return false;
			}

			// With no active host row, Save fails without any message.
			if( !cbHost.GetActiveIter( out var iter ) )
			{
				return false;
			}

			var hostMode = (PassPortalHostMode) storeHost.GetValue( iter, COMBO_BOX_COLUMN_VALUE );
			switch( hostMode )
			{
				case PassPortalHostMode.TeamxConnectAddress:
					if( string.IsNullOrEmpty( cbEndpoint.Entry.Text ) )
					{
						UIManager.ShowErrorMessage( MsgResources.TheEndpointIsRequired );
						return false;
					}

					break;

				case PassPortalHostMode.Custom:
					if( string.IsNullOrEmpty( txtUrl.Text ) )
					{
						UIManager.ShowErrorMessage( MsgResources.TheUrlIsRequired );
						return false;
					}
					else if( !txtUrl.Text.ToLowerInvariant().StartsWith( "http://" ) && !txtUrl.Text.ToLowerInvariant().StartsWith( "https://" ) && UIManager.ShowYesNoQuestionMessage( MsgResources.TheUrlDoesntStartWithHttpOrHttpsDoYouWantToContinue ) != System.Windows.Forms.DialogResult.Yes )
					{
						return false;
					}

					break;
			}


			// All fields are stored whatever the host mode, so the endpoint and URL of the unused
			// mode are kept too.
			connection.Credentials.PassPortalHostMode = hostMode;
			connection.Credentials.PassPortalEndPoint = cbEndpoint.Entry.Text;
			connection.Credentials.PassPortalUrl = txtUrl.Text;
			connection.Credentials.PassPortalUsername = txtEmail.Text;
			connection.Credentials.PassPortalPassword = txtMasterPassword.Text;
			connection.Credentials.PassPortalOrganizationPassphrase = txtPassphrase.Text;
			connection.Credentials.PassPortalPromptForOrganizationPassphrase = chkPromptPassphrase.Active;
			connection.Credentials.PassPortalPromptWithPasswordList = chkPromptList.Active;
			connection.Credentials.PassPortalPasswordID = id;
			connection.Credentials.PassPortalPasswordClientID = clientId;
			connection.Credentials.PassPortalPasswordClientName = ClientName;
			connection.Credentials.PassPortalPasswordCredentialName = CredentialType;
			connection.Credentials.PassPortalPasswordUserName = Username;
			connection.Credentials.PassPortalPasswordDescription = Description;

			return true;
		}

		private void LoadSettings()
		{
			// Fills the host combo with localized enum values and makes the one equal to the
			// stored host mode active.
			EnumHelper.PopulateLocalized<PassPortalHostMode>( cbHost, value => value == connection.Credentials.PassPortalHostMode );
			cbEndpoint.Entry.Text = connection.Credentials.PassPortalEndPoint;
			txtUrl.Text = connection.Credentials.PassPortalUrl;
			txtEmail.Text = connection.Credentials.PassPortalUsername;
			txtMasterPassword.Text = connection.Credentials.PassPortalPassword;
			txtPassphrase.Text = connection.Credentials.PassPortalOrganizationPassphrase;
			chkPromptPassphrase.Active = connection.Credentials.PassPortalPromptForOrganizationPassphrase;
			chkPromptList.Active = connection.Credentials.PassPortalPromptWithPasswordList;
			id = connection.Credentials.PassPortalPasswordID;
			clientId = connection.Credentials.PassPortalPasswordClientID;
			ClientName = connection.Credentials.PassPortalPasswordClientName;
			CredentialType = connection.Credentials.PassPortalPasswordCredentialName;
			Username = connection.Credentials.PassPortalPasswordUserName;
			Description = connection.Credentials.PassPortalPasswordDescription;
		}

		/// <summary>
		/// Runs the same host checks as Save, gets a passphrase, then opens the entry picker; on a
		/// valid pick the hidden ids and info rows are replaced but nothing reaches the connection
		/// until Save.
		/// </summary>
		private void OnBrowse( object sender, EventArgs args )
		{
			if( !cbHost.GetActiveIter( out var iter ) )
			{
				return;
			}

			var hostMode = (PassPortalHostMode) storeHost.GetValue( iter, COMBO_BOX_COLUMN_VALUE );
			switch( hostMode )
			{
				case PassPortalHostMode.TeamxConnectAddress:
					if( string.IsNullOrEmpty( cbEndpoint.Entry.Text ) )
					{
						UIManager.ShowErrorMessage( MsgResources.TheEndpointIsRequired );
						return;
					}

					break;

				case PassPortalHostMode.Custom:
					if( string.IsNullOrEmpty( txtUrl.Text ) )
					{
						UIManager.ShowErrorMessage( MsgResources.TheUrlIsRequired );
						return;
					}
					else if( !txtUrl.Text.ToLowerInvariant().StartsWith( "http://" ) && !txtUrl.Text.ToLowerInvariant().StartsWith( "https://" ) && UIManager.ShowYesNoQuestionMessage( MsgResources.TheUrlDoesntStartWithHttpOrHttpsDoYouWantToContinue ) != System.Windows.Forms.DialogResult.Yes )
					{
						return;
					}

					break;
			}

			string organizationPassphrase;
			// When prompting is on, an empty or dismissed passphrase dialog ends the browse with
			// no message.
			if( chkPromptPassphrase.Active )
			{
				organizationPassphrase = UIService.ShowPassPortalOrganizationPassphrase();
				if( string.IsNullOrEmpty( organizationPassphrase ) )
				{
					return;
				}
			}
			else
			{
				organizationPassphrase = txtPassphrase.Text;
			}

			var result = UIService.ShowSelectPassPortalEntry( Url, txtEmail.Text, txtMasterPassword.Text, organizationPassphrase, (PassPortalRequestUserResult) null );
			if( result.Canceled )
			{
				return;
			}

			// The result replaces all six fields together, so a pick never leaves values of an
			// earlier selection behind.
			id = result.ID;
			clientId = result.ClientID;
			ClientName = result.ClientName;
			Description = result.Description;
			Username = result.Username;
			CredentialType = result.CredentialName;
		}

		/// <summary>
		/// Shows the endpoint widgets only in endpoint mode and the URL widgets only in custom
		/// mode; in any other mode both groups are hidden.
		/// </summary>
		private void OnHostChange( object sender, EventArgs args )
		{
			if( !cbHost.GetActiveIter( out var iter ) )
			{
				return;
			}

			var hostMode = (PassPortalHostMode) storeHost.GetValue( iter, COMBO_BOX_COLUMN_VALUE );
			sgEndPoint.Widgets.ForEach( widget => widget.Visible = hostMode == PassPortalHostMode.TeamxConnectAddress );
			sgUrl.Widgets.ForEach( widget => widget.Visible = hostMode == PassPortalHostMode.Custom );
		}

		/// <summary>
		/// Greys out the widgets in the group while list prompting is on, since an entry is then
		/// picked at connect time.
		/// </summary>
		private void OnPromptWithListToggle( object sender, EventArgs args )
		{
			sgPromptList.Widgets.ForEach( widget => widget.Sensitive = !chkPromptList.Active );
		}

		/// <summary>
		/// Disables the passphrase widgets while the passphrase is asked for at connect time.
		/// </summary>
		private void OnPromptForPassphraseToggle( object sender, EventArgs args )
		{
			sgPromptPassphrase.Widgets.ForEach( widget => widget.Sensitive = !chkPromptPassphrase.Active );
		}
	}

	/// <summary>
	/// Settings page for a credential held in a local safe database file, identified by a hidden
	/// uuid plus the group and title shown to the user.
	/// </summary>
	[EditorForTypeDescriptor(typeof(PasswordSafeCredentialResolverConnectionTypeDescriptor))]
	public class PasswordSafeCredentialSettingsView : Grid, ISettingPage
	{
#pragma warning disable 649

		[Builder.Object] private readonly Entry txtDatabase;
		[Builder.Object] private readonly Entry txtGroup;
		[Builder.Object] private readonly Entry txtTitle;
		[Builder.Object] private readonly CheckButton chkPromptList;
		[Builder.Object] private readonly SizeGroup sgPromptList;

#pragma warning restore 649

		private readonly Connection connection;

		/// <summary>
		/// Entry id picked through OnBrowseGroup; never shown, but saved with the other fields.
		/// </summary>
		private string uuid;

		public PasswordSafeCredentialSettingsView( Connection connection ) : this( connection, BuilderHelper.CreateBuilder( "Views.Connections.CredentialSettings.PasswordSafeCredentialSettingsView" ) )
		{
		}

		private PasswordSafeCredentialSettingsView( Connection connection, Builder builder ) : base( builder.GetObject( "MainWidget" ).Handle )
		{
			builder.Autoconnect( this );
			BuilderHelper.Translate( this );

			this.connection = connection;

			LoadSettings();
		}

		/// <summary>
		/// No checks here: every field is copied to the connection and the result is always true.
		/// </summary>
		public bool Save()
		{
			connection.Credentials.PasswordSafeDatabase = txtDatabase.Text;
			connection.Credentials.PasswordSafeUuid = uuid;
			connection.Credentials.PasswordSafeGroup = txtGroup.Text;
			connection.Credentials.PasswordSafeTitle = txtTitle.Text;
			connection.Credentials.PromptForCredential = chkPromptList.Active;

			return true;
		}

		private void LoadSettings()
		{
			txtDatabase.Text = connection.Credentials.PasswordSafeDatabase;
			uuid = connection.Credentials.PasswordSafeUuid;
			txtGroup.Text = connection.Credentials.PasswordSafeGroup;
			txtTitle.Text = connection.Credentials.PasswordSafeTitle;
			chkPromptList.Active = connection.Credentials.PromptForCredential;
		}

		/// <summary>
		/// Lets the user pick a database file, starting in the home folder and filtered to the
		/// single listed extension; the path is copied only when Open is chosen.
		/// </summary>
		private void OnBrowseDatabase( object sender, EventArgs args )
		{
			string[] extensions = { "psafe3" };

			var dialog = new FileChooserDialog( string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept )
			{
				Filter = new FileFilter()
			};
			dialog.SetCurrentFolder( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ) );

			Array.ForEach( extensions, ext => dialog.Filter.AddPattern( $"*.{ext}" ) );

			if( dialog.Run() == (int) ResponseType.Accept )
			{
				txtDatabase.Text = dialog.Filename;
			}

			// Destroy runs whether the dialog was accepted or cancelled.
			dialog.Destroy();
		}

		/// <summary>
		/// Needs an existing database file, then saves the current fields so the entry picker
		/// receives a clone of the credentials holding the unsaved edits.
		/// </summary>
		private void OnBrowseGroup( object sender, EventArgs args )
		{
			if( !File.Exists( txtDatabase.Text ) )
			{
				UIService.ShowErrorMessage( MsgResources.TheDatabaseDoesNotExist, false );
				return;
			}

			if( !Save() )
			{
				return;
			}

			var result = UIService.SelectPasswordSafeEntry( connection.Credentials.Clone() );
			if( result.Canceled )
			{
				return;
			}

			// The title and group are read back from the database for the chosen uuid, so the
			// entries show the stored values for that entry.
			var reader = new PasswordSafeReader( txtDatabase.Text );

			uuid = result.CredentialDynamicParameter.Value;
			txtTitle.Text = reader.GetTitle( uuid );
			txtGroup.Text = reader.GetGroup( uuid );
		}

		/// <summary>
		/// Opens the password tool's project website through the tracking service.
		/// </summary>
		private void OnHelp( object sender, EventArgs args )
		{
			TrackingService.OpenUrl( "http://pwsafe.org/" );
		}

		/// <summary>
		/// Greys out the widgets in the group while the user is to be prompted with the list at
		/// connect time.
		/// </summary>
		private void OnPromptWithListToggle( object sender, EventArgs args )
		{
			sgPromptList.Widgets.ForEach( widget => widget.Sensitive = !chkPromptList.Active );
		}
	}
}

/*
 * Builds a settings page that edits a connection's event-logging options: whether to warn when the
 * session is already open, and whether a comment and a ticket number are prompted for or required
 * on open, on close and when credentials are viewed. The constructor binds the builder widgets,
 * loads the checkbox states from connection.Events, then hides or disables controls according to
 * the connection type and whether close logging is supported. The toggle handlers enable each
 * "required" checkbox only while its prompt checkbox is checked. Save writes the states back and
 * stores a "required" flag as false when it is disabled or its prompt is off.
 */
using Client.Helpers;
using Client.Interfaces;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections
{
	public class ConnectionSessionLogSettingsView : Grid, ISettingPage
	{
		#region UI Components

		/// <summary>
		/// Shown only when the warn checkbox is disabled because close logging is not supported.
		/// </summary>
		[Builder.Object] private readonly Label lblWarnIfAlreadyOpenedNotSupported;
		[Builder.Object] private readonly CheckButton chkWarnIfAlreadyOpened;

		[Builder.Object] private readonly CheckButton chkOpenCommentPrompt;
		[Builder.Object] private readonly CheckButton chkOpenCommentIsRequired;
		[Builder.Object] private readonly CheckButton chkOpenTicketNumberIsRequired;

		[Builder.Object] private readonly CheckButton chkCloseCommentPrompt;
		[Builder.Object] private readonly CheckButton chkCloseCommentIsRequired;
		[Builder.Object] private readonly CheckButton chkCloseTicketNumberIsRequired;

		[Builder.Object] private readonly CheckButton chkPromptForCommentOnCredentialsViewed;
		[Builder.Object] private readonly CheckButton chkCredentialsViewedCommentIsRequired;
		[Builder.Object] private readonly CheckButton chkCredentialsViewedTicketNumberIsRequired;

		#endregion

		private readonly Connection connection;

		public ConnectionSessionLogSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSessionLogSettingsView"))
		{
		}

		private ConnectionSessionLogSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;
			this.LoadSettings();

			// Credential types hide the warn checkbox and the open and close groups, and keep only
			// the credentials-viewed group. The early return skips the support check, so the label
			// keeps the visibility set in the builder definition.
			if (this.connection.IsCredentialType(false))
			{
				this.chkWarnIfAlreadyOpened.Visible = false;

				this.chkOpenCommentPrompt.Visible = false;
				this.chkOpenCommentIsRequired.Visible = false;
				this.chkOpenTicketNumberIsRequired.Visible = false;

				this.chkCloseCommentPrompt.Visible = false;
				this.chkCloseCommentIsRequired.Visible = false;
				this.chkCloseTicketNumberIsRequired.Visible = false;
				return;
			}

			// The support check uses the embedded or external close-logging mode for the
			// connection's type and subtype, depending on OpenEmbedded. For example, an embedded
			// connection whose embedded mode is None gets a disabled checkbox and a visible label.
			this.chkWarnIfAlreadyOpened.Sensitive = (this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None) || (!this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None);
			this.lblWarnIfAlreadyOpenedNotSupported.Visible = !this.chkWarnIfAlreadyOpened.Sensitive;
		}

		#region ISettingPage implementation

		/// <summary>
		/// WarnIfAlreadyOpened is saved from Active even when that checkbox is disabled.
		/// </summary>
		public bool Save()
		{
			this.connection.Events.WarnIfAlreadyOpened = this.chkWarnIfAlreadyOpened.Active;
			this.connection.Events.OpenCommentPrompt = this.chkOpenCommentPrompt.Active;
			// The open and close "required" flags are masked by Sensitive, which the prompt toggle
			// handlers set. So a checked "required" box under an unchecked prompt saves false.
			this.connection.Events.OpenCommentIsRequired = this.chkOpenCommentIsRequired.Active && this.chkOpenCommentIsRequired.Sensitive;
			this.connection.Events.TicketNumberIsRequiredOnOpen = this.chkOpenTicketNumberIsRequired.Active && this.chkOpenTicketNumberIsRequired.Sensitive;
			this.connection.Events.CloseCommentPrompt = this.chkCloseCommentPrompt.Active;
			this.connection.Events.CloseCommentIsRequired = this.chkCloseCommentIsRequired.Active && this.chkCloseCommentIsRequired.Sensitive;
			this.connection.Events.TicketNumberIsRequiredOnClose = this.chkCloseTicketNumberIsRequired.Active && this.chkCloseTicketNumberIsRequired.Sensitive;
			this.connection.Events.CredentialViewedPrompt = this.chkPromptForCommentOnCredentialsViewed.Active;
			// The credentials-viewed flags are masked by the prompt checkbox's Active state
			// directly rather than by Sensitive.
			this.connection.Events.CredentialViewedCommentIsRequired = this.chkCredentialsViewedCommentIsRequired.Active && this.chkPromptForCommentOnCredentialsViewed.Active;
			this.connection.Events.TicketNumberIsRequiredOnCredentialViewed = this.chkCredentialsViewedTicketNumberIsRequired.Active && this.chkPromptForCommentOnCredentialsViewed.Active;

			return true;
		}

		#endregion

		/// <summary>
		/// Only copies values into the checkboxes. Sensitivity of the "required" boxes is not set
		/// here, and only the toggle handlers change it.
		/// </summary>
		private void LoadSettings()
		{
			this.chkWarnIfAlreadyOpened.Active = this.connection.Events.WarnIfAlreadyOpened;
			this.chkOpenCommentPrompt.Active = this.connection.Events.OpenCommentPrompt;
			this.chkOpenCommentIsRequired.Active = this.connection.Events.OpenCommentIsRequired;
			this.chkOpenTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnOpen;
			this.chkCloseCommentPrompt.Active = this.connection.Events.CloseCommentPrompt;
			this.chkCloseCommentIsRequired.Active = this.connection.Events.CloseCommentIsRequired;
			this.chkCloseTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnClose;

			this.chkPromptForCommentOnCredentialsViewed.Active = this.connection.Events.CredentialViewedPrompt;
			this.chkCredentialsViewedCommentIsRequired.Active = this.connection.Events.CredentialViewedCommentIsRequired;
			this.chkCredentialsViewedTicketNumberIsRequired.Active = this.connection.Events.TicketNumberIsRequiredOnCredentialViewed;
		}

		/// <summary>
		/// Enables the open "required" checkboxes only while the open prompt is checked, and Save
		/// relies on this state.
		/// </summary>
		private void OnPromptOpenToggle(object sender, System.EventArgs args)
		{
			this.chkOpenCommentIsRequired.Sensitive = this.chkOpenCommentPrompt.Active;
			this.chkOpenTicketNumberIsRequired.Sensitive = this.chkOpenCommentPrompt.Active;
		}

		/// <summary>
		/// The same rule for the close prompt and its "required" checkboxes.
		/// </summary>
		private void OnPromptCloseToggle(object sender, System.EventArgs args)
		{
			this.chkCloseCommentIsRequired.Sensitive = this.chkCloseCommentPrompt.Active;
			this.chkCloseTicketNumberIsRequired.Sensitive = this.chkCloseCommentPrompt.Active;
		}

		/// <summary>
		/// The same rule for the credentials-viewed prompt. Save masks these flags by the prompt's
		/// Active state rather than by this sensitivity.
		/// </summary>
		private void OnPromptCredentialsViewedToggle(object sender, System.EventArgs args)
		{
			this.chkCredentialsViewedCommentIsRequired.Sensitive = this.chkPromptForCommentOnCredentialsViewed.Active;
			this.chkCredentialsViewedTicketNumberIsRequired.Sensitive = this.chkPromptForCommentOnCredentialsViewed.Active;
		}
	}
}

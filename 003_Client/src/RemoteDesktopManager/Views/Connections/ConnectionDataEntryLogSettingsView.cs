/*
 * Edits a connection's comment-prompt settings for two events: opening the entry and viewing its
 * credentials. LoadSettings copies the Events flags into check boxes. The toggle handlers make
 * each event's "required" boxes editable only while a prompt for that event is on. Save writes the
 * boxes back and drops any required flag whose prompt is off.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionDataEntryLogSettingsView : Grid, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly CheckButton chkOpenCommentPromptOnBrowserExtensionLink;
        [Builder.Object] private readonly CheckButton chkOpenCommentPrompt;
        [Builder.Object] private readonly CheckButton chkOpenCommentIsRequired;
        [Builder.Object] private readonly CheckButton chkOpenTicketNumberIsRequired;
        [Builder.Object] private readonly CheckButton chkPromptForCommentOnCredentialsViewed;
        [Builder.Object] private readonly CheckButton chkCredentialsViewedCommentIsRequired;
        [Builder.Object] private readonly CheckButton chkCredentialsViewedTicketNumberIsRequired;
#pragma warning restore CS0649

        private readonly Connection connection;

        public ConnectionDataEntryLogSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionDataEntryLogSettingsView"))
        {
        }

        private ConnectionDataEntryLogSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            LoadSettings();
        }

        public bool Save()
        {
            connection.Events.OpenCommentPromptOnBrowserExtensionLink = chkOpenCommentPromptOnBrowserExtensionLink.Active;
            connection.Events.OpenCommentPrompt = chkOpenCommentPrompt.Active;
            // A required box counts only while it is sensitive, which OnPromptOpenToggle ties to
            // either open prompt. For example, with both open prompts unchecked, a checked
            // OpenCommentIsRequired is saved as false.
            connection.Events.OpenCommentIsRequired = chkOpenCommentIsRequired.Active && chkOpenCommentIsRequired.Sensitive;
            connection.Events.TicketNumberIsRequiredOnOpen = chkOpenTicketNumberIsRequired.Active && chkOpenTicketNumberIsRequired.Sensitive;
            connection.Events.CredentialViewedPrompt = chkPromptForCommentOnCredentialsViewed.Active;
            // Here the prompt's Active state is checked directly instead of Sensitive. Both give
            // the same result once OnPromptCredentialsViewedToggle has run, since it sets
            // Sensitive from that same box.
            connection.Events.CredentialViewedCommentIsRequired = chkCredentialsViewedCommentIsRequired.Active && chkPromptForCommentOnCredentialsViewed.Active;
            connection.Events.TicketNumberIsRequiredOnCredentialViewed = chkCredentialsViewedTicketNumberIsRequired.Active && chkPromptForCommentOnCredentialsViewed.Active;

            return true;
        }

        private void LoadSettings()
        {
            chkOpenCommentPromptOnBrowserExtensionLink.Active = connection.Events.OpenCommentPromptOnBrowserExtensionLink;
            chkOpenCommentPrompt.Active = connection.Events.OpenCommentPrompt;
            // Required flags are loaded as stored, even when their prompt is off; it is Save that
            // clears them.
            chkOpenCommentIsRequired.Active = connection.Events.OpenCommentIsRequired;
            chkOpenTicketNumberIsRequired.Active = connection.Events.TicketNumberIsRequiredOnOpen;
            chkPromptForCommentOnCredentialsViewed.Active = connection.Events.CredentialViewedPrompt;
            chkCredentialsViewedCommentIsRequired.Active = connection.Events.CredentialViewedCommentIsRequired;
            chkCredentialsViewedTicketNumberIsRequired.Active = connection.Events.TicketNumberIsRequiredOnCredentialViewed;
        }

        private void OnPromptOpenToggle(object sender, System.EventArgs args)
        {
            // Either the direct open prompt or the browser-extension prompt is enough to make the
            // open-related required options editable.
            chkOpenCommentIsRequired.Sensitive = chkOpenCommentPrompt.Active || chkOpenCommentPromptOnBrowserExtensionLink.Active;
            chkOpenTicketNumberIsRequired.Sensitive = chkOpenCommentPrompt.Active || chkOpenCommentPromptOnBrowserExtensionLink.Active;
        }

        private void OnPromptCredentialsViewedToggle(object sender, System.EventArgs args)
        {
            // Both credential required options follow the single credentials-viewed prompt.
            chkCredentialsViewedCommentIsRequired.Sensitive = chkPromptForCommentOnCredentialsViewed.Active;
            chkCredentialsViewedTicketNumberIsRequired.Sensitive = chkPromptForCommentOnCredentialsViewed.Active;
        }
    }
}

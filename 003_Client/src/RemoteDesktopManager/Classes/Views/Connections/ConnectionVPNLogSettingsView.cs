/*
 * Edits a connection's open/close event options: the already-opened warning and the open and close
 * comment prompts, each with a "required" flag. The warning checkbox is enabled only when the
 * connection type supports log close for the way the connection opens (embedded or external);
 * otherwise a not-supported label appears. The toggle handlers enable each "required" checkbox
 * only while its matching prompt checkbox is checked. Save writes all five checkbox states back
 * into connection.Events.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;
using System;

namespace Client.Views.Connections
{
    public class ConnectionVPNLogSettingsView : Grid, ISettingPage
    {
        private readonly Connection connection;
        public ConnectionVPNLogSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSessionLogSettingsView"))
        {

        }

        private ConnectionVPNLogSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            LoadSettings();
            // && binds tighter than ||, so each open mode is checked against its own support
            // query; for example, an embedded connection whose SupportLogCloseEmbedded returns
            // None gets a disabled checkbox and a visible label.
            chkWarnIfAlreadyOpened.Sensitive = this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None
                || !this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal(this.connection.ConnectionType, this.connection.ConnectionSubType) != ConnectionLogCloseMode.None;
            lblWarnIfAlreadyOpenedNotSupported.Visible = !chkWarnIfAlreadyOpened.Sensitive;
        }

        /// <summary>
        /// Every value is written whatever each checkbox's sensitivity, so a disabled but checked
        /// box is still saved as true; the method always returns true.
        /// </summary>
        public bool Save()
        {
            connection.Events.WarnIfAlreadyOpened = chkWarnIfAlreadyOpened.Active;
            connection.Events.OpenCommentPrompt = chkOpenCommentPrompt.Active;
            connection.Events.OpenCommentIsRequired = chkOpenCommentIsRequired.Active;
            connection.Events.CloseCommentPrompt = chkCloseCommentPrompt.Active;
            connection.Events.CloseCommentIsRequired = chkCloseCommentIsRequired.Active;
            return true;
        }

        private void LoadSettings()
        {
            chkWarnIfAlreadyOpened.Active = connection.Events.WarnIfAlreadyOpened;
            chkOpenCommentPrompt.Active = connection.Events.OpenCommentPrompt;
            chkOpenCommentIsRequired.Active = connection.Events.OpenCommentIsRequired;
            chkCloseCommentPrompt.Active = connection.Events.CloseCommentPrompt;
            chkCloseCommentIsRequired.Active = connection.Events.CloseCommentIsRequired;
        }

        /// <summary>
        /// Making the checkbox insensitive does not clear it, so its Active state is still saved.
        /// </summary>
        private void OnPromptOpenToggle(object sender, EventArgs args)
        {
            chkOpenCommentIsRequired.Sensitive = chkOpenCommentPrompt.Active;
        }

        private void OnPromptCloseToggle(object sender, EventArgs args)
        {
            chkCloseCommentIsRequired.Sensitive = chkCloseCommentPrompt.Active;
        }
#pragma warning disable 649
        [Builder.Object] private readonly Label lblWarnIfAlreadyOpenedNotSupported;
        [Builder.Object] private readonly CheckButton chkWarnIfAlreadyOpened;
        [Builder.Object] private readonly CheckButton chkOpenCommentPrompt;
        [Builder.Object] private readonly CheckButton chkOpenCommentIsRequired;
        [Builder.Object] private readonly CheckButton chkCloseCommentPrompt;
        [Builder.Object] private readonly CheckButton chkCloseCommentIsRequired;
#pragma warning restore 649

    }
}

/*
 * Shows a connection's pre-connection message and asks for a passcode; OK responds Ok only when
 * the typed text equals the connection events' passcode, and Cancel responds Cancel.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows
{
    public class BeforeConnectionPromptMessageWindow : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly Entry txtPasscode;
        [Builder.Object] private readonly Label lblMessage;
        [Builder.Object] private readonly Image imgMain;
        private readonly ConnectionEvents connectionEvents;
        #endregion

        #region Constructor

        public BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents)
            : this(connectionEvents, BuilderHelper.CreateBuilder("Windows." + nameof(BeforeConnectionPromptMessageWindow)))
        {
        }

        private BeforeConnectionPromptMessageWindow(ConnectionEvents connectionEvents, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connectionEvents = connectionEvents;
            Title = string.Empty;

            // connectionEvents must not be null, because its message is read here at once.
            lblMessage.Text = this.connectionEvents.BeforeConnectionPromptMessage;
            imgMain.Pixbuf = ImageManager.ApplicationLarge.ToPixbuf();
        }

        #endregion

        #region Events

        private void OnOk(object sender, EventArgs args)
        {
            // Exact, case-sensitive string comparison; a mismatch sends no response, so the dialog
            // stays open for another try.
            if (txtPasscode.Text == connectionEvents.BeforeConnectionPassCode)
            {
                Respond(ResponseType.Ok);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
        }

        #endregion
    }
}

/*
 * Prompts for a Google Authenticator code at login, showing the account and an option to trust the
 * device. The caller fills Account, runs the dialog and reads Key and TrustThisDevice after an Ok
 * response; no code is checked here.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.TwoFactorAuthentication
{
    public class GoogleAuthenticatorLoginWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Image imgGoogleAuthenticator;
        [Builder.Object]
        private readonly Entry txtSecretKey;
        [Builder.Object]
        private readonly Entry txtAccount;
        [Builder.Object]
        private readonly Button butCancel;
        [Builder.Object]
        private readonly Button butOk;
        [Builder.Object]
        private readonly CheckButton chkTrustDevice;

        public GoogleAuthenticatorLoginWindow() : this(BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.GoogleAuthenticatorLoginWindow")) { }

        private GoogleAuthenticatorLoginWindow(Builder builder) : base(builder.GetObject(nameof(GoogleAuthenticatorLoginWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgGoogleAuthenticator.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardGoogleAuthenticatorLarge;
        }

        public string Key
        {
            get => txtSecretKey.Text;
            set => txtSecretKey.Text = value;
        }

        public string Account
        {
            get => txtAccount.Text;
            set => txtAccount.Text = value;
        }

        public bool TrustThisDevice
        {
            get => chkTrustDevice.Active;
            set => chkTrustDevice.Active = value;
        }

        private void OnKeyChange(object sender, EventArgs args)
        {
            // OK is enabled only while the code field holds text; its state before the first edit
            // comes from the builder definition.
            butOk.Sensitive = !string.IsNullOrEmpty(Key);
        }

        private void OnOk(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }
    }
}

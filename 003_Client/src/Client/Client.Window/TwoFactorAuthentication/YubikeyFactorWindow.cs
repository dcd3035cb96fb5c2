/*
 * Sets up a Yubikey as a second factor. Save accepts the entered key only if YubikeyManager
 * validates it, unless the pre-configured checkbox is both visible and checked. Save's enabled
 * state depends on the key text and on CanConfigureLater, which the checkbox overwrites. The
 * parameterless constructor starts with CanConfigureLater false.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.TwoFactorAuthentication
{
    public class YubikeyFactorWindow : TwoFactorWindow
    {
        [Builder.Object]
        private readonly Image imgYubikeyFactor;
        [Builder.Object]
        private readonly Entry txtYubikey;
        [Builder.Object]
        private readonly Button butCancel;
        [Builder.Object]
        private readonly Button butSave;
        [Builder.Object]
        private readonly CheckButton chkPreConfigured;

        public YubikeyFactorWindow() : this(false) { }

        public YubikeyFactorWindow(bool canConfigureLater) : this(canConfigureLater, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.YubikeyFactorWindow"))
        {
        }

        private YubikeyFactorWindow(bool canConfigureLater, Builder builder) : base(canConfigureLater, builder.GetObject(nameof(YubikeyFactorWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgYubikeyFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardYubikeyLarge;

            // The key field is empty at construction, so Save starts enabled only when setup may
            // be deferred.
            butSave.Sensitive = CanConfigureLater;
        }

        public string Yubikey
        {
            get => txtYubikey.Text;
            set => txtYubikey.Text = value;
        }

        private void OnYubikeyChange(object sender, EventArgs args)
        {
            // This handler looks only at the text, so clearing the key disables Save even while
            // CanConfigureLater is true.
            butSave.Sensitive = !string.IsNullOrEmpty(txtYubikey.Text);
        }

        private void OnPreConfiguredCheck(object sender, EventArgs args)
        {
            CanConfigureLater = chkPreConfigured.Active;
            butSave.Sensitive = CanConfigureLater || !string.IsNullOrEmpty(txtYubikey.Text);
        }

        private void OnSave(object sender, EventArgs args)
        {
            // Both the visible checkbox and the flag are needed to skip validation; otherwise an
            // invalid key keeps the dialog open and shows an error.
            if ((chkPreConfigured.Visible && CanConfigureLater) || YubikeyManager.ValidateKey(txtYubikey.Text))
            {
                Respond(ResponseType.Accept);
                Hide();
            }
            else
            {
                Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.YubikeyIsInvalid, null, null);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }
    }
}

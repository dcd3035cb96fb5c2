/*
 * Prompts for a Yubikey value at login, with an option to trust the device. The caller reads
 * Yubikey and TrustThisDevice after an Ok response; the key is not validated here.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.TwoFactorAuthentication
{
    public class YubikeyLoginWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Image imgYubikeyFactor;
        [Builder.Object]
        private readonly Entry txtYubikey;
        [Builder.Object]
        private readonly Button butCancel;
        [Builder.Object]
        private readonly Button butOk;
        [Builder.Object]
        private readonly CheckButton chkTrustDevice;

        public YubikeyLoginWindow() : this(BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.YubikeyLoginWindow")) { }

        private YubikeyLoginWindow(Builder builder) : base(builder.GetObject(nameof(YubikeyLoginWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgYubikeyFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardYubikeyLarge;
        }

        public string Yubikey
        {
            get => txtYubikey.Text;
            set => txtYubikey.Text = value;
        }

        public bool TrustThisDevice
        {
            get => chkTrustDevice.Active;
            set => chkTrustDevice.Active = value;
        }

        private void OnYubikeyChange(object sender, EventArgs args)
        {
            // OK is enabled only while the key field holds text; its state before the first edit
            // comes from the builder definition.
            butOk.Sensitive = !string.IsNullOrEmpty(txtYubikey.Text);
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

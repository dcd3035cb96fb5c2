/*
 * Sets up Google Authenticator as a second factor. Construction generates a new raw secret, shows
 * its base32 form with the descriptor's account name, and leaves the QR image empty until
 * SetQRCodeImage is called. The user enters a code from the authenticator app, and Validate
 * accepts only if the code checks out against the shown secret. The exception is when the
 * pre-configured option is both visible and checked, in which case Validate accepts with no code.
 * Validate's enabled state follows the code entry and the CanConfigureLater flag inherited from
 * TwoFactorWindow.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.TwoFactorAuthentication
{
    public class GoogleAuthenticatorFactorWindow : TwoFactorWindow
    {
        [Builder.Object]
        private readonly Image imgGoogleAuthenticator;
        [Builder.Object]
        private readonly Image imgGoogleAuthQR;
        [Builder.Object]
        private readonly Entry txtSecretKey;
        [Builder.Object]
        private readonly Entry txtAccount;
        [Builder.Object]
        private readonly Entry txtValidationCode;
        [Builder.Object]
        private readonly Button butCancel;
        [Builder.Object]
        private readonly Button butValidate;
        [Builder.Object]
        private readonly CheckButton chkPreConfigured;

        public GoogleAuthenticatorFactorWindow() : this(false, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.GoogleAuthenticatorFactorWindow"))
        {
            // CanConfigureLater is always false on this path, so the checkbox is hidden and
            // OnValidate must check a code.
            chkPreConfigured.Visible = CanConfigureLater;
        }

        public GoogleAuthenticatorFactorWindow(bool canConfigureLater) : this(canConfigureLater, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.GoogleAuthenticatorFactorWindow"))
        {
        }

        private GoogleAuthenticatorFactorWindow(bool canConfigureLater, Builder builder) : base(canConfigureLater, builder.GetObject(nameof(GoogleAuthenticatorFactorWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgGoogleAuthenticator.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardGoogleAuthenticatorLarge;
            AccountName = GoogleAuthenticatorTwoFactorDescriptor.AccountName;
            // A fresh secret is made on every construction; RawKey keeps it unchanged while
            // SecretKey puts its base32 text in the entry that OnValidate and the QR code read.
            RawKey = GoogleAuthenticatorManager.GenerateSecret();
            SecretKey = GoogleAuthenticatorManager.GetBase32Secret(RawKey);

            // The code entry is still empty at this point, so the button starts enabled only when
            // CanConfigureLater is true.
            butValidate.Sensitive = CanConfigureLater || !string.IsNullOrEmpty(ValidationCode);
        }

        public string AccountName
        {
            get => txtAccount.Text;
            set => txtAccount.Text = value;
        }

        private string SecretKey
        {
            get => txtSecretKey.Text;
            set => txtSecretKey.Text = value;
        }

        private string ValidationCode => txtValidationCode.Text;

        public string RawKey { get; }

        private void OnValidationCodeChange(object sender, EventArgs args)
        {
            butValidate.Sensitive = CanConfigureLater || !string.IsNullOrEmpty(txtValidationCode.Text);
        }

        private void OnValidate(object sender, EventArgs args)
        {
            // The shortcut needs the checkbox to be visible as well as the flag being set. A
            // window built with canConfigureLater true but a hidden checkbox still has the button
            // enabled, yet must pass the code check to be accepted.
            if ((chkPreConfigured.Visible && CanConfigureLater) || GoogleAuthenticatorManager.IsValid(SecretKey, ValidationCode, 1))
            {
                Respond(ResponseType.Accept);
                Hide();
            }
            else
            {
                Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourGoogleAuthenticator, null, null);
            }
        }

        private void OnPreConfiguredCheck(object sender, EventArgs args)
        {
            CanConfigureLater = chkPreConfigured.Active;
            butValidate.Sensitive = CanConfigureLater || !string.IsNullOrEmpty(ValidationCode);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        /// <summary>
        /// The QR code encodes the application name with the current AccountName and SecretKey, so
        /// call this after any change to AccountName; a Pixbuf is decoded from the returned image
        /// bytes.
        /// </summary>
        public void SetQRCodeImage()
        {
            byte[] imageBuffer =
                GoogleAuthenticatorManager.GetQRCodeImage(ApplicationService.ApplicationName, AccountName, SecretKey);
            imgGoogleAuthQR.Pixbuf = new Gdk.Pixbuf(imageBuffer);
        }
    }
}

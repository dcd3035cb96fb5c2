/*
 * Configures a time-based code factor and checks codes at log on. Configure runs a window and,
 * only on Accept, writes the base-32 secret, account name and state flags into the TwoFactorInfo.
 * ValidateDataSourceMode keeps asking for a code until one passes
 * GoogleAuthenticatorManager.IsValid or the user cancels.
 */
using System;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Google Authenticator (time-based codes): the secret is shown as a QR code when configured, a code is asked at log on.</summary>
    public class GoogleAuthenticatorTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        /// <summary>The account name the authenticator application shows: the one set in the options, else user@computer.</summary>
        public static string AccountName
        {
            get
            {
                string name = Kernel.OptionService.Instance.GoogleAuthenticatorAccountNameOverride;
                // A blank override falls back to the current user name, "@" and the machine name.
                return string.IsNullOrWhiteSpace(name) ? Environment.UserName + "@" + Environment.MachineName : name;
            }
        }

        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.GoogleAuthenticator;

        public override string Name => "Google Authenticator";

        public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userId)
        {
            var window = new GoogleAuthenticatorFactorWindow(userId != Guid.Empty);
            try
            {
                // A blank stored name leaves the window's own account name unchanged.
                if (!string.IsNullOrWhiteSpace(info.AccountName))
                {
                    window.AccountName = info.AccountName;
                }

                window.SetQRCodeImage();
                if (window.Run() != (int)ResponseType.Accept)
                {
                    return false;
                }

                info.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
                // The key is stored in base-32 form, the same value that ValidateDataSourceMode
                // later passes to IsValid.
                info.Key = GoogleAuthenticatorManager.GetBase32Secret(window.RawKey);
                info.AccountName = window.AccountName;
                // The two flags are always opposite here: deferring setup marks the factor
                // pre-configured rather than configured.
                info.IsPreConfigured = window.CanConfigureLater;
                info.IsConfigured = !window.CanConfigureLater;
                return true;
            }
            finally
            {
                window.Destroy();
            }
        }

        public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            // Each wrong code shows an error and opens a fresh window; only a non-Ok close leaves,
            // returning false. Login expects Ok, while Configure expects Accept.
            while (true)
            {
                var window = new GoogleAuthenticatorLoginWindow { Account = string.IsNullOrEmpty(info.AccountName) ? AccountName : info.AccountName };
                string code;
                try
                {
                    if (window.Run() != (int)ResponseType.Ok)
                    {
                        return false;
                    }

                    code = window.Key;
                }
                finally
                {
                    // The window is destroyed before the code is checked, so the error message
                    // appears with no login window open.
                    window.Destroy();
                }

                if (GoogleAuthenticatorManager.IsValid(info.Key, code, 1))
                {
                    return true;
                }

                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToValidateYourGoogleAuthenticator);
            }
        }
    }
}

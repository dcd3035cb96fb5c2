/*
 * Edits the Dashlane email, master password and device key kept in the data source's user
 * settings. The constructor fills the three fields from those settings, or leaves them empty when
 * there are none. OK writes them back and saves the settings; when there are no user settings, OK
 * stores nothing.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// The user's own Dashlane account (email, master password, device key), kept in the data source's user settings
    /// and used by the Dashlane entries set to "use my account settings".
    /// </summary>
    public class DashlaneMyAccountSettingsWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtUki;
        [Builder.Object] private readonly Button butOk;

        public DashlaneMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder("Windows.DashlaneMyAccountSettingsWindow"))
        {
        }

        private DashlaneMyAccountSettingsWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Adds the show/hide toggle to the password field.
            new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword);

            var settings = DataSourceService.UserSettings;
            txtUsername.Text = settings?.DashlaneUsername ?? string.Empty;
            txtPassword.Text = settings?.DashlanePassword ?? string.Empty;
            txtUki.Text = settings?.DashlaneUki ?? string.Empty;

            this.Default = butOk;
            // Runs once, so OK's state matches the loaded values from the start.
            this.OnValueChange(this, System.EventArgs.Empty);
        }

        private void OnClear(object sender, System.EventArgs args)
        {
            txtUsername.Text = string.Empty;
            txtPassword.Text = string.Empty;
            txtUki.Text = string.Empty;
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            var settings = DataSourceService.UserSettings;
            if (settings == null)
                return;

            settings.DashlaneUsername = txtUsername.Text.Trim();
            // The email and device key are trimmed; the password is kept exactly as typed, spaces
            // included.
            settings.DashlanePassword = txtPassword.Text;
            settings.DashlaneUki = txtUki.Text.Trim();
            DataSourceService.SaveUserSettings();
        }

        // Both or neither of the email and the password.
        private void OnValueChange(object sender, System.EventArgs args)
        {
            // Example: email filled and password empty gives false == true, so OK is disabled;
            // both empty enables OK, which lets the account be cleared.
            butOk.Sensitive = string.IsNullOrEmpty(txtUsername.Text) == string.IsNullOrEmpty(txtPassword.Text);
        }
    }
}

/*
 * A modal dialog for the account settings of the 1Password data source: a username, password and
 * secret key. The fields are loaded from the user settings, and null values become empty. OK
 * requires all three fields. It writes them back to the settings, saves them, then responds Ok and
 * hides the dialog. Clear and the two generator buttons change only the fields, so nothing is
 * stored before OK.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class OnePasswordMyAccountSettingWindow : BaseModalDialog
    {
        #region BuilderControls

        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtSecretKey;

        #endregion

        public OnePasswordMyAccountSettingWindow() : this(Helpers.BuilderHelper.CreateBuilder("Windows.OnePasswordMyAccountSettingWindow"))
        {
        }

        private OnePasswordMyAccountSettingWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            // Null stored values become empty text so the entries and OnOk's checks start from a
            // plain string.
            Username = DataSourceManager.UserSettings.OnePasswordUsername ?? string.Empty;
            Password = DataSourceManager.UserSettings.OnePasswordPassword ?? string.Empty;
            SecretKey = DataSourceManager.UserSettings.OnePasswordSecretKey ?? string.Empty;
        }

        /// <summary>
        /// Private wrappers over the entries, used by the constructor and by OnOk's checks.
        /// </summary>
        private string Username
        {
            get => txtUsername.Text;
            set => txtUsername.Text = value;
        }

        private string Password
        {
            get => txtPassword.Text;
            set => txtPassword.Text = value;
        }

        private string SecretKey
        {
            get => txtSecretKey.Text;
            set => txtSecretKey.Text = value;
        }

        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            // A null or empty result leaves the current password untouched.
            var password = UIManager.ShowPasswordGenerator(passwordOnly: true);

            if (!string.IsNullOrEmpty(password))
            {
                txtPassword.Text = password;
            }
        }

        private void OnSecretKeyGenerator(object sender, System.EventArgs args)
        {
            // The secret key field is filled from the same password-only generator; a null or
            // empty result leaves it unchanged.
            var secretKey = UIManager.ShowPasswordGenerator(passwordOnly: true);

            if (!string.IsNullOrEmpty(secretKey))
            {
                txtSecretKey.Text = secretKey;
            }
        }

        /// <summary>
        /// Clears only the entries; the stored settings keep their values unless OK is pressed
        /// afterwards.
        /// </summary>
        private void OnClear(object sender, System.EventArgs args)
        {
            txtUsername.Text = txtPassword.Text = txtSecretKey.Text = string.Empty;
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            // Checks stop at the first empty field in the order username, password, secret key,
            // and the dialog stays open.
            if (string.IsNullOrEmpty(Username))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(SecretKey))
            {
                UIManager.ShowErrorMessage(MsgResources.SecretKeyIsRequired);
                return;
            }

            DataSourceManager.UserSettings.OnePasswordUsername = txtUsername.Text;
            DataSourceManager.UserSettings.OnePasswordPassword = txtPassword.Text;
            DataSourceManager.UserSettings.OnePasswordSecretKey = txtSecretKey.Text;
            // All three values are assigned before the single save, so they are written together.
            DataSourceManager.SaveUserSettings();

            Respond(ResponseType.Ok);
            Hide();
        }
    }
}

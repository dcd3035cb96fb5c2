/*
 * Login dialog for a MySQL data source that doubles as the prompt for going offline. The
 * constructor flag picks the logo, title and OK button label. The properties read and write the
 * entry widgets directly, so values set before the dialog runs appear pre-filled. Values read
 * afterwards are whatever the entries hold at that moment.
 */
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;

namespace Client.Views.Login
{
    public class MySQLLoginView : BaseModalDialog
    {
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtSchema;

        public MySQLLoginView(bool isOfflinePrompt) : this(isOfflinePrompt, BuilderHelper.CreateBuilder("Views.Login.MySQLLoginView"))
        {
        }

        private MySQLLoginView(bool isOfflinePrompt, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // true selects the offline logo, title and button label; false selects the MySQL login
            // ones.
            imgLogo.Pixbuf = (Pixbuf) (isOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceMySQLLarge);
            lblTitle.Text = isOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmMySQLLogin_WizardTitle;
            butOk.Label = isOfflinePrompt ? UIResources.butGoOffline : UIResources.butLogin;

             // The visibility toggle is bound to txtPassword but not kept in a field.
             new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword);
        }

        public string Password
        {
            get => txtPassword.Text;
            set => txtPassword.Text = value;
        }

        public string Schema
        {
            get => txtSchema.Text;
            set => txtSchema.Text = value;
        }

        public string Username
        {
            get => txtUsername.Text;
            set => txtUsername.Text = value;
        }

        /// <summary>
        /// Setting false makes the username entry insensitive, so a preset username cannot be
        /// edited.
        /// </summary>
        public bool UsernameEditable
        {
            get => txtUsername.Sensitive;
            set => txtUsername.Sensitive = value;
        }
    }
}

/*
 * A modal prompt for a 1Password passphrase: the caller may fill the database field, and reads
 * back Password after OK.
 */
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    public class OnePasswordPassphraseWindow : BaseModalDialog
    {
        #region BuilderControls

        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtPassword;

        [Builder.Object] private readonly Button butOk;

        #endregion

        public OnePasswordPassphraseWindow() : this(BuilderHelper.CreateBuilder("Windows.OnePasswordPassphraseWindow"))
        {
        }

        private OnePasswordPassphraseWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string Database
        {
            get => txtDatabase.Text;
            set => txtDatabase.Text = value;
        }

        public string Password => txtPassword.Text;

        /// <summary>
        /// OK is enabled only while the password entry has text, and is updated on each change of
        /// that entry.
        /// </summary>
        private void OnPasswordChange(object sender, System.EventArgs args)
        {
            butOk.Sensitive = !string.IsNullOrEmpty(txtPassword.Text);
        }
    }
}

/*
 * A modal prompt for external credentials: the username field is pre-filled from the caller, and
 * after the dialog closes the caller reads back only the typed password.
 */
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    public class ExternalCredentialsPomptWindow : BaseModalDialog
    {
        #region BuilderControls

        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtUsername;

        [Builder.Object] private readonly Image imgTitle;
        [Builder.Object] private readonly Label lblTitle;

        #endregion

        public ExternalCredentialsPomptWindow(string username)
            : this(username, BuilderHelper.CreateBuilder("Windows.ExternalCredentialsPomptWindow"))
        {
        }

        private ExternalCredentialsPomptWindow(string username, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
            // The username is only pre-filled; no public member reads it back, so edits to it are
            // not returned.
            this.txtUsername.Text = username;
        }

        public string Password => this.txtPassword.Text;
    }
}

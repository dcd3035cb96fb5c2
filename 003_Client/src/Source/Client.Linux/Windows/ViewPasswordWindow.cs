/*
 * Modal window that shows a connection's username, domain and password, with copy buttons and a
 * mask toggle. The constructor stores the passed values, fills the entries and disables each copy
 * button whose value is empty. Each copy handler records a touch through
 * DataEntryConnectionTypeService only when ClipboardManager.CopySecure reports success. OnOk
 * writes the mask state back to the option extension before hiding.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Windows
{
    public class ViewPasswordWindow : BaseModalDialog
    {
        [Builder.Object] private Entry txtUsername;
        [Builder.Object] private Entry txtDomain;
        [Builder.Object] private Entry txtPassword;
        [Builder.Object] private CheckButton chkMaskPassword;
        [Builder.Object] private Label lblConnection;
        [Builder.Object] private Label lblFolder;
        [Builder.Object] private Button butCopyUsername;
        [Builder.Object] private Button butCopyDomain;
        [Builder.Object] private Button butCopyPassword;
        [Builder.Object] private Image imgConnection;
        private readonly Connection connection;
        private readonly string UserName;
        private readonly string Domain;
        private readonly string Password;
        private readonly OpenSessionComment prompt;

        public ViewPasswordWindow(Connection connection, string userName, string domain, string password, OpenSessionComment prompt) : this(connection, userName, domain, password, prompt , BuilderHelper.CreateBuilder("Windows.ViewPasswordWindow"))
        {

        }

        private ViewPasswordWindow(Connection connection, string userName, string domain, string password, OpenSessionComment prompt, Builder builder) : base(builder.GetObject("ViewPasswordWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.UserName = userName;
            this.Domain = domain;
            this.Password = password;
            // A null prompt is replaced with a fresh OpenSessionComment, so the touch calls always
            // receive an object.
            this.prompt = prompt ?? new OpenSessionComment();

            this.imgConnection.Pixbuf = (Gdk.Pixbuf)connection.LargeImage;
            this.lblConnection.Text = connection.Name;
            this.lblFolder.Text = connection.GroupNameFormatted;
            this.txtUsername.Text = this.UserName;
            this.txtDomain.Text = this.Domain;
            this.txtPassword.Text = this.Password;
            this.butCopyUsername.Sensitive = !string.IsNullOrEmpty(this.txtUsername.Text);
            this.butCopyDomain.Sensitive = !string.IsNullOrEmpty(this.txtDomain.Text);
            this.butCopyPassword.Sensitive = !string.IsNullOrEmpty(this.txtPassword.Text);

            // Masked when the stored preference says so, or whenever saving that state is turned
            // off. Example: with SaveViewPasswordMaskPasswordState false, Active is true whatever
            // the stored flag; with it true, the stored flag is used as is.
            this.chkMaskPassword.Active = OptionManager.OptionExtension.FrmViewPasswordMaskPassword || !OptionManager.Options.SaveViewPasswordMaskPasswordState;
        }

        public void OnMaskPassword(object sender, EventArgs args)
        {
            // Visibility false hides the characters, so an active check box masks the password.
            this.txtPassword.Visibility = !this.chkMaskPassword.Active;
        }

        public void OnCopyUsername(object sender, EventArgs args)
        {
            // Copies the value passed to the constructor rather than the entry text, so edits made
            // in the entry are not what gets copied.
            if (ClipboardManager.CopySecure(this.UserName))
            {
                DataEntryConnectionTypeService.TouchCopyUserName(this.connection, this.prompt);
            }
        }

        public void OnCopyDomain(object sender, EventArgs args)
        {
            if (ClipboardManager.CopySecure(this.Domain))
            {
                DataEntryConnectionTypeService.TouchCopyDomain(this.connection, this.prompt);
            }
        }

        public void OnCopyPassword(object sender, EventArgs args)
        {
            if (ClipboardManager.CopySecure(this.Password))
            {
                DataEntryConnectionTypeService.TouchCopyPassword(this.connection, this.prompt);
            }
        }

        public void OnOk(object sender, EventArgs args)
        {
            // Saved on every OK whether or not SaveViewPasswordMaskPasswordState is set; the
            // constructor decides whether the saved value is used.
            OptionManager.OptionExtension.FrmViewPasswordMaskPassword = this.chkMaskPassword.Active;
            this.Hide();
        }
    }
}

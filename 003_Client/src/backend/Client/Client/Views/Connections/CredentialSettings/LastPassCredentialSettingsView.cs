/*
 * Edits the LastPass settings of a credential connection: the account email, a master password or
 * a prompt for it, and either a fixed entry or a list to choose from at connect time. The
 * constructor loads the builder layout and fills the widgets from Credentials. Save validates the
 * input, sets fixed web-filler options and writes the widgets back through
 * CommitDataIntoConnection. OnBrowse commits first so the LastPass service starts from the values
 * on screen, then lets the user pick an entry title.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

using Client.Windows.Select;
using Client.Views.Controls;
using Client.Helpers;
using Gtk;
using Client.Interfaces;
using Daldevel.Utils;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Registered as the editor for the LastPass credential resolver type.
    /// </summary>
    [EditorForTypeDescriptor(typeof(LastPassCredentialResolverConnectionTypeDescriptor))]
    public class LastPassCredentialSettingsView : Notebook, ISettingPage
    {
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly Entry txtTitle;
        [Builder.Object] private readonly Button butBrowse;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        /// <summary>
        /// The two size groups double as lists of widgets that the toggle handlers enable or
        /// disable together.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgTitle;

        private readonly Connection connection;
        /// <summary>
        /// Set by OnBrowse and cleared by Save when the list prompt is on; it is not written to
        /// Credentials here.
        /// </summary>
        private string uuid;

        public LastPassCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.LastPassCredentialSettingsView")) { }

        private LastPassCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = credentialsConnection;

            // Wraps the raw layout button so that it controls whether txtPassword is visible, and
            // gives it the connection.
            var passVisibilityBtn = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), this.txtPassword);
            passVisibilityBtn.Connection = this.connection;

            this.LoadSettings();
        }

        /// <summary>
        /// If the connection is not a LastPass credential, Save returns true without any checks, so
        /// this page never blocks saving another type.
        /// </summary>
        public bool Save()
        {
            if (this.connection.Credentials.CredentialType != CredentialResolverConnectionType.LastPass)
            {
                return true;
            }

            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredLastPassAccountName);
                return false;
            }

            // A password is required only when it is not asked for each time.
            if (!this.chkAlwaysAskPassword.Active && (string.IsNullOrEmpty(this.txtPassword.Text)))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredLastPassEntryName);
                return false;
            }

            if (this.chkAlwaysAskPassword.Active)
            {
                this.txtPassword.Text = string.Empty;
            }

            // With the list prompt on, the title and uuid are cleared, so no fixed entry is kept.
            if (this.chkAlwaysPromptWithList.Active)
            {
                this.txtTitle.Text = string.Empty;
                this.uuid = string.Empty;
            }

            // These three options are set to the same fixed values on every save, whatever was
            // stored before.
            this.connection.Credentials.WebFillerPort = 9999;
            this.connection.Credentials.WebBrowserApplication = WebBrowserApplication.Chrome;
            this.connection.Credentials.LastPassMode = LastPassModeType.WebFiller;

            this.CommitDataIntoConnection();

            return true;
        }

        private void CommitDataIntoConnection()
        {
            this.connection.Credentials.LastPassAccountName = this.txtEmail.Text;
            this.connection.Credentials.LastPassPassword = this.txtPassword.Text;
            this.connection.Credentials.LastPassAlwaysPromptForPassword = this.chkAlwaysAskPassword.Active;
            this.connection.Credentials.LastPassName = this.txtTitle.Text;
            this.connection.Credentials.LastPassAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;
        }

        private void LoadSettings()
        {
            this.txtEmail.Text = this.connection.Credentials.LastPassAccountName;
            this.txtPassword.Text = this.connection.Credentials.LastPassPassword;
            this.chkAlwaysAskPassword.Active = this.connection.Credentials.LastPassAlwaysPromptForPassword;
            this.txtTitle.Text = this.connection.Credentials.LastPassName;
            this.chkAlwaysPromptWithList.Active = this.connection.Credentials.LastPassAlwaysPromptWithList;
        }

        /// <summary>
        /// Commits the current widgets and passes Credentials.Clone() to LastPassService.Init. If
        /// the service is not initialized afterwards, nothing else happens.
        /// </summary>
        private void OnBrowse(object sender, System.EventArgs args)
        {
            this.CommitDataIntoConnection();
            LastPassService.Init(this.connection.Credentials.Clone());

            if (!LastPassService.IsInitialized)
            {
                return;
            }

            var result = UIService.ShowSelectLastPassEntry(LastPassService.AccountList(), this.txtEmail.Text);

            // On cancel, the current title and uuid are kept.
            if (result.Canceled) return;

            this.txtTitle.Text = result.Name;
            this.uuid = result.UuId;
        }

        /// <summary>
        /// An empty generator result leaves the current password unchanged.
        /// </summary>
        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            var result = UIManager.ShowPasswordGenerator();

            if (!string.IsNullOrEmpty(result))
            {
                this.txtPassword.Text = result;
            }
        }

        /// <summary>
        /// Every widget in the group is enabled only while the box is unchecked.
        /// </summary>
        private void OnAlwaysAskPasswordToggle(object sender, System.EventArgs args)
        {
            this.sgPassword.Widgets.ForEach(widget => widget.Sensitive = !this.chkAlwaysAskPassword.Active);
        }

        private void OnAlwaysPromptListToggle(object sender, System.EventArgs args)
        {
            this.sgTitle.Widgets.ForEach(widget => widget.Sensitive = !this.chkAlwaysPromptWithList.Active);
        }
    }
}

/*
 * A GTK settings page that edits how a connection resolves its credentials from another password
 * server: the URL and port, the user name and password, each of which can defer to the user's
 * account settings, and the chosen credential entry. LoadSettings fills the widgets from
 * connection.Credentials. CommitIntoConnection writes the widgets straight back; Save calls it,
 * but so do the browse, refresh and validate handlers before they contact the server, so those
 * actions change the connection before any Save. The chosen entry's ID is kept in credentialID and
 * its name in txtCredential.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Core;
using Widget = Gtk.Widget;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptorAttribute(typeof(PleasantPasswordServerCredentialResolverConnectionTypeDescriptor))]
    public class PleasantPasswordServerCredentialSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkUseAccountSettingsUrl;
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly SpinButton spinPort;
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtCredential;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgAccountSettingsUrl;
        [Builder.Object] private readonly SizeGroup sgCredential;

        private readonly Connection connection;


        public PleasantPasswordServerCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.PleasantPasswordServerCredentialSettingsView"))
        {
        }

        /// <summary>
        /// The base constructor wraps the builder's MainWidget handle, and Autoconnect must bind
        /// the fields before Translate, the visibility button and LoadSettings use them.
        /// </summary>
        private PleasantPasswordServerCredentialSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Wires the show/hide button to the password entry.
            var passwordVisibility = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword)
            {
                Connection = this.connection
            };

            LoadSettings();
        }

        /// <summary>
        /// An empty ID means no credential is chosen, and full validation rejects that unless
        /// prompting is on.
        /// </summary>
        private string credentialID = string.Empty;

        /// <summary>
        /// Returns true without writing when the connection uses a different credential type. When
        /// account settings are in use, the URL, port, user name and password are reset to blanks
        /// and port 10001 before committing, so the account values are not stored in the
        /// connection.
        /// </summary>
        public bool Save()
        {
            if (connection.Credentials.CredentialType != CredentialResolverConnectionType.PleasantPasswordServer)
            {
                return true;
            }

            if (!ValidateSettings())
            {
                return false;
            }

            if (chkUseAccountSettingsUrl.Active)
            {
                txtUrl.Text = string.Empty;
                spinPort.Value = 10001;
            }

            if (chkUseAccountSettings.Active)
            {
                txtUsername.Text = string.Empty;
                txtPassword.Text = string.Empty;
            }

            CommitIntoConnection();
            return true;
        }

        /// <summary>
        /// Copies the widgets into connection.Credentials without any validation; the port is
        /// stored as a decimal.
        /// </summary>
        private void CommitIntoConnection()
        {
            connection.Credentials.UseMyAccountSettingsForHost = chkUseAccountSettingsUrl.Active;
            connection.Credentials.PleasantPasswordServerWebUrl = txtUrl.Text;
            connection.Credentials.PleasantPasswordServerPort = (decimal)spinPort.Value;
            connection.Credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            connection.Credentials.PleasantPasswordServerUserName = txtUsername.Text;
            connection.Credentials.PleasantPasswordServerPassword = txtPassword.Text;
            connection.Credentials.PleasantPasswordServerCredentialID = credentialID;
            connection.Credentials.PleasantPasswordServerCredentialName = txtCredential.Text;
            connection.Credentials.PromptForCredential = chkPromptList.Active;
        }

        private void LoadSettings()
        {
            chkUseAccountSettingsUrl.Active = connection.Credentials.UseMyAccountSettingsForHost;
            txtUrl.Text = connection.Credentials.PleasantPasswordServerWebUrl;
            // The stored decimal port is converted to double because SpinButton.Value is a double.
            spinPort.Value = (double)(decimal)connection.Credentials.PleasantPasswordServerPort;
            chkUseAccountSettings.Active = connection.Credentials.UseMyAccountSettings;
            txtUsername.Text = connection.Credentials.PleasantPasswordServerUserName;
            txtPassword.Text = connection.Credentials.PleasantPasswordServerPassword;
            credentialID = connection.Credentials.PleasantPasswordServerCredentialID;
            txtCredential.Text = connection.Credentials.PleasantPasswordServerCredentialName;
            chkPromptList.Active = connection.Credentials.PromptForCredential;
        }

        /// <summary>
        /// The URL is required unless the account URL is used, and the user name and password
        /// unless account settings are used. With partial set, the credential check is skipped,
        /// because the browse handler is the step that picks the credential.
        /// </summary>
        private bool ValidateSettings(bool partial = false)
        {
            if (!chkUseAccountSettingsUrl.Active)
            {
                if (string.IsNullOrEmpty(txtUrl.Text))
                {
                    UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheServerUrlIsRequired);
                    return false;
                }
            }

            if (!chkUseAccountSettings.Active)
            {
                if (string.IsNullOrEmpty(txtUsername.Text))
                {
                    UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheUserNameIsRequired);
                    return false;
                }

                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.ThePasswordIsRequired);
                    return false;
                }
            }

            if (partial)
            {
                return true;
            }

            if (!chkPromptList.Active && string.IsNullOrEmpty(credentialID))
            {
                UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.CredentialIsRequired);
                return false;
            }

            return true;
        }

        private void OnBrowseUrl(object sender, EventArgs args)
        {
            // Opens the raw URL text; the port is not appended.
            TrackingManager.OpenUrl(txtUrl.Text);
        }

        /// <summary>
        /// Commits the current values so the picker connects with them. Cancelling keeps the
        /// previous credential; otherwise the picked name and ID replace it, with the ID cast to a
        /// string.
        /// </summary>
        private void OnBrowseCredential(object sender, EventArgs args)
        {
            if (!ValidateSettings(true))
            {
                return;
            }

            CommitIntoConnection();

            var result = UIService.ShowSelectPleasantPasswordServerEntry(connection.Credentials);
            if (result.Canceled)
            {
                return;
            }
            txtCredential.Text = result.Name;
            credentialID = (string)result.ID;
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }
            CommitIntoConnection();

            // The reader is disposed after the lookup, and only the shown name is refreshed: a
            // null result leaves the text as it was, and the ID never changes here.
            using (var reader = new PleasantPasswordServerReader(connection.Credentials))
            {
                var credential = reader.GetCredential(this.connection.Credentials.PleasantPasswordServerCredentialID);
                if (credential == null)
                {
                    return;
                }

                this.txtCredential.Text = credential.Name;
            }
        }

        private void OnValidate(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            CommitIntoConnection();

            // The reader gets a clone, so validating cannot change the connection's credentials.
            var reader = new PleasantPasswordServerReader(connection.Credentials.Clone());
            if (reader.Validate())
            {
                // After a successful check, the account values are copied into the fields and
                // validation runs again. For example, if account settings are on but the saved
                // user name is empty, ValidateSettings shows the user-name error, and then the
                // reader's last error is shown if it has one.
                if (chkUseAccountSettings.Active)
                {
                    txtUsername.Text = DataSourceService.UserSettings.PleasantPasswordServerUserName;
                    txtPassword.Text = DataSourceService.UserSettings.PleasantPasswordServerPassword;
                }

                if (chkUseAccountSettingsUrl.Active)
                {
                    txtUrl.Text = DataSourceService.UserSettings.PleasantPasswordServerWebUrl;
                    spinPort.Value = (int)DataSourceService.UserSettings.PleasantPasswordServerPort;
                }

                if (ValidateSettings())
                {
                    UIService.ShowMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.ValidationSuccessful);
                    return;
                }
            }

            if (reader.LastError != null)
            {
                UIService.ShowErrorMessage(reader.LastError.Message);
            }
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            // An empty or null result keeps the current password.
            var password = UIManager.ShowPasswordGenerator(true);
            if (!string.IsNullOrEmpty(password))
            {
                txtPassword.Text = password;
            }
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // While prompting with a list, the fixed-credential widgets are disabled.
            this.sgCredential.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        private void OnAccountSettingsToggle(object sender, EventArgs args)
        {
            // The widgets in this size group are enabled only while account settings are off.
            this.sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettings.Active);
        }

        private void OnAccountSettingsUrlToggle(object sender, EventArgs args)
        {
            // The URL widgets are enabled only while the account URL is off.
            this.sgAccountSettingsUrl.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettingsUrl.Active);
        }
    }
}

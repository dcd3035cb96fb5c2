/*
 * Edits a connection's Azure Key Vault credential settings on a Gtk grid built from a builder
 * definition. The constructor loads values from the connection's Credentials. Save checks the
 * required fields, blanks the fields that do not apply, and writes every value back. Browsing
 * takes the vault URL, client id and secret from the user-level settings or from the entries,
 * opens a selection dialog with them, and puts the picked secret's id into the secret field. Two
 * toggle handlers enable or disable the account and secret widget groups.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.AzureKeyVaultCredentialResolverConnectionTypeDescriptor))]
    public class AzureKeyVaultCredentialSettingsView : Gtk.Grid, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly Entry txtClientId;
        [Builder.Object] private readonly Entry txtClientSecret;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtSecret;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgSecret;
        /// <summary>
        /// Its Credentials are filled in the constructor and written only by a successful Save.
        /// </summary>
        private readonly Connection connection;

        public AzureKeyVaultCredentialSettingsView(Connection connection) : this(connection, Client.Helpers.BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.AzureKeyVaultCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect binds the widget fields before LoadSettings reads them.
        /// </summary>
        private AzureKeyVaultCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawObject("butVisibility"), new[] { txtClientSecret }) { Connection = this.connection };

            LoadSettings();;
        }

        /// <summary>
        /// The URL, client id and client secret are required only with account settings off, and
        /// they fail only when empty. The secret name is required only without list prompting, and
        /// whitespace alone also fails it.
        /// </summary>
        public bool Save()
        {
            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtUrl.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtClientId.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtClientSecret.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired);
                return false;
            }

            if (!chkPromptList.Active && string.IsNullOrWhiteSpace(txtSecret.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheSecretIsRequired);
                return false;
            }

            // When prompting with a list the secret name is blanked so an empty name is stored.
            if (chkPromptList.Active)
            {
                txtSecret.Text = string.Empty;
            }

            // With account settings on, the per-connection URL, client id and secret are blanked
            // before being written, so they are stored empty.
            if (chkUseAccountSettings.Active)
            {
                txtClientId.Text = string.Empty;
                txtClientSecret.Text = string.Empty;
                txtUrl.Text = string.Empty;
            }
            
            connection.Credentials.AzureKeyVaultUseMyAccountSettings = chkUseAccountSettings.Active;
            connection.Credentials.AzureKeyVaultURL = txtUrl.Text;
            connection.Credentials.AzureKeyVaultClientID = txtClientId.Text;
            connection.Credentials.AzureKeyVaultClientSecret = txtClientSecret.Text;
            connection.Credentials.AzureKeyVaultUsername = txtUsername.Text;

            connection.Credentials.AzureKeyVaultSecretName = txtSecret.Text;
            connection.Credentials.AzureKeyVaultAlwaysPromptWithList = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            chkUseAccountSettings.Active = connection.Credentials.AzureKeyVaultUseMyAccountSettings;
            txtUrl.Text = connection.Credentials.AzureKeyVaultURL;
            txtClientId.Text = connection.Credentials.AzureKeyVaultClientID;
            txtClientSecret.Text = connection.Credentials.AzureKeyVaultClientSecret;
            txtUsername.Text = connection.Credentials.AzureKeyVaultUsername;
            txtSecret.Text = connection.Credentials.AzureKeyVaultSecretName;
            chkPromptList.Active = connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
        }

        /// <summary>
        /// With account settings on, missing user-level values open the account settings dialog,
        /// and a false return aborts. The values are then read again from the user settings.
        /// </summary>
        private void OnBrowseSecret(object sender, EventArgs args)
        {
            var url = string.Empty;
            var clientId = string.Empty;
            var clientSecret = string.Empty;

            if (chkUseAccountSettings.Active)
            {
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultUrl))
                {
                    if (!UIService.ShowAzureKeyVaultMyAccountSettings())
                    {
                        return;
                    }
                }

                clientId = DataSourceService.UserSettings.AzureKeyVaultClientID;
                clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
                url = DataSourceService.UserSettings.AzureKeyVaultUrl;
            }
            else
            {
                url = txtUrl.Text;
                clientId = txtClientId.Text;
                clientSecret = txtClientSecret.Text;
            }

            // The same three checks apply to whichever source filled the values; each failure
            // shows its message and stops.
            if (string.IsNullOrEmpty(url))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(clientId))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired);
                return;
            }

            if (string.IsNullOrEmpty(clientSecret))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired);
                return;
            }

            ISelectAzureKeyVaultResult result = UIService.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);
            
            // Cancelling or selecting nothing leaves the secret field unchanged.
            if (result.Canceled || result.SelectedItem == null)
            {
                return;
            }

            // The item's Id is stored as the secret name.
            txtSecret.Text = result.SelectedItem.Id;
        }
        
        /// <summary>
        /// Account-specific widgets are editable only while account settings are off.
        /// </summary>
        private void OnUseAccountSettings(object sender, EventArgs args)
        {
            sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettings.Active);
        }

        /// <summary>
        /// The secret widgets are disabled while the list is always prompted.
        /// </summary>
        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            sgSecret.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }
    }
}

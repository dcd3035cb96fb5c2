/*
 * A GTK settings page for a 1Password credential resolver, driven by a mode combo with NotSet,
 * IntegratedApplication and Web entries. The constructor binds the builder widgets, attaches
 * visibility toggles to the password and secret key entries and loads the stored Credentials into
 * the controls. Change and toggle handlers show, hide or disable widget groups, gathered through
 * size groups, according to the mode, the host and the checkboxes. The browse handlers open a
 * local keychain or a web session so the user can pick an entry, and they fill the title, uuid and
 * account fields from that choice. Save blanks the controls that do not apply to the chosen mode,
 * then copies all controls into Credentials.
 */
using System;
using Client.Enums;
using Client.Extensions;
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
using Gtk;
using PasswordManagerAccess.OnePassword;
using Environment = System.Environment;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(OnePasswordCredentialResolverConnectionTypeDescriptor))]
    public class OnePasswordCredentialSettingsView : Box, ISettingPage
    {
        [Builder.Object] private readonly Label lblFeatureNotSupported = null;

        [Builder.Object] private readonly ComboBox cbMode = null;
        [Builder.Object] private readonly ListStore storeMode = null;

        [Builder.Object] private readonly Grid grid = null;

        [Builder.Object] private readonly ComboBox cbHost = null;
        [Builder.Object] private readonly ListStore storeHost = null;

        [Builder.Object] private readonly ComboBox cbRegion = null;
        [Builder.Object] private readonly ListStore storeRegion = null;

        [Builder.Object] private readonly Entry txtUrl = null;

        [Builder.Object] private readonly Entry txtDatabase = null;

        [Builder.Object] private readonly Entry txtUsername = null;

        [Builder.Object] private readonly Entry txtPassword = null;

        [Builder.Object] private readonly Entry txtSecretKey = null;

        [Builder.Object] private readonly Entry txtTitleIntegrated = null;
        [Builder.Object] private readonly Button butTitleIntegrated = null;

        [Builder.Object] private readonly Entry txtTitleWeb = null;
        [Builder.Object] private readonly Button butTitleWeb = null;

        [Builder.Object] private readonly Entry txtDomainSearch = null;

        [Builder.Object] private readonly Entry txtUuid = null;

        [Builder.Object] private readonly CheckButton chkAccountSettings = null;

        [Builder.Object] private readonly CheckButton chkAskPassword = null;

        [Builder.Object] private readonly CheckButton chkPromptList = null;


        [Builder.Object] private readonly SizeGroup sgRegion = null;
        [Builder.Object] private readonly SizeGroup sgUrl = null;
        [Builder.Object] private readonly SizeGroup sgPassword = null;
        [Builder.Object] private readonly SizeGroup sgAccountSettings = null;
        [Builder.Object] private readonly SizeGroup sgIntegrated = null;
        [Builder.Object] private readonly SizeGroup sgWeb = null;

        private readonly Connection connection;

        public OnePasswordCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.OnePasswordCredentialSettingsView"))
        {
        }

        private OnePasswordCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            this.connection = connection;

            // Neither button is kept in a field. Each one pairs a toggle widget with its entry and
            // receives the connection.
            var btnPasswordVisibility = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword) {Connection = this.connection};
            var btnKeyVisibility = new PasswordVisibilityButton(builder.GetRawObject("butKeyVisibility"), txtSecretKey) {Connection = this.connection};

            LoadSettings();
        }

        /// <summary>
        /// Reads column 1 of the active mode row. With no active row, it returns the enum's zero
        /// value.
        /// </summary>
        private OnePasswordModeType Mode
        {
            get
            {
                return cbMode.GetActiveIter(out var iter) ? (OnePasswordModeType)storeMode.GetValue(iter, 1) : 0;
            }
        }

        public bool Save()
        {
            // For any other credential type, nothing is written. True is returned so that saving
            // the connection still goes on.
            if (connection.Credentials.CredentialType != CredentialResolverConnectionType.OnePassword)
            {
                return true;
            }
            
            connection.Credentials.OnePasswordMode = Mode;

            // Entries cleared here feed the shared assignments after the switch. For example, in
            // NotSet mode the password and uuid are stored as empty strings.
            switch (connection.Credentials.OnePasswordMode)
            {
                case OnePasswordModeType.NotSet:
                    txtDatabase.Text = string.Empty;
                    txtPassword.Text = string.Empty;
                    txtTitleIntegrated.Text = string.Empty;
                    txtUuid.Text = string.Empty;
                    break;
                case OnePasswordModeType.IntegratedApplication:
                    connection.Credentials.LastPassName = string.Empty;
                    // IntegratedApplication and Web both reset LastPassName, WebFillerPort to 9999
                    // and the browser application to Internet.
                    connection.Credentials.WebFillerPort = 9999;
                    connection.Credentials.WebBrowserApplication = WebBrowserApplication.Internet;
                    break;
                case OnePasswordModeType.Web:
                    // Web mode always ends up with a uuid. A blank one is generated here and
                    // stored by the OnePasswordUuid assignment below.
                    if (string.IsNullOrEmpty(txtUuid.Text))
                    {
                        txtUuid.Text = PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid();
                    }

                    // With prompt-with-list checked, the account name is blanked through
                    // txtTitleWeb and the stored account id is cleared.
                    if (chkPromptList.Active)
                    {
                        txtTitleWeb.Text = string.Empty;
                        connection.Credentials.OnePasswordAccountId = string.Empty;
                    }

                    // Using the user's own account settings blanks the per-connection username,
                    // password and secret key and turns off ask-password, so those values are
                    // saved empty.
                    if (chkAccountSettings.Active)
                    {
                        txtUsername.Text = string.Empty;
                        txtPassword.Text = string.Empty;
                        txtSecretKey.Text = string.Empty;
                        chkAskPassword.Active = false;
                    }

                    // The host combo is read only in Web mode. In other modes, the stored host
                    // mode is kept.
                    if (cbHost.GetActiveIter(out var hostIter))
                    {
                        connection.Credentials.OnePasswordWebHostMode = (OnePasswordWebHostMode) storeHost.GetValue(hostIter, 1);
                    }

                    // The URL is kept only for a self-hosted server. For the hosted account it is
                    // saved empty.
                    if (connection.Credentials.OnePasswordWebHostMode == OnePasswordWebHostMode.My1PasswordAccount)
                    {
                        txtUrl.Text = string.Empty;
                    }

                    connection.Credentials.LastPassName = string.Empty;
                    connection.Credentials.WebFillerPort = 9999;
                    connection.Credentials.WebBrowserApplication = WebBrowserApplication.Internet;
                    break;
            }

            // The region is saved in every mode, as long as a region row is active.
            if (cbRegion.GetActiveIter(out var regionIter))
            {
                connection.Credentials.OnePasswordWebEndpoint = (OnePasswordWebEndpoint)storeRegion.GetValue(regionIter, 1);
            }

            connection.Credentials.OnePasswordWebUrl = txtUrl.Text;
            connection.Credentials.OnePasswordUseMyAccountSettings = chkAccountSettings.Active;
            connection.Credentials.OnePasswordUsername = txtUsername.Text;
            connection.Credentials.OnePasswordDatabasePassword = txtPassword.Text;
            connection.Credentials.OnePasswordAlwaysPromptForPassword = chkAskPassword.Active;
            connection.Credentials.OnePasswordSecretKey = txtSecretKey.Text;
            connection.Credentials.OnePasswordAccountName = txtTitleWeb.Text;
            connection.Credentials.PromptForCredential = chkPromptList.Active;
            connection.Credentials.OnePasswordWebDomainField = txtDomainSearch.Text;
            connection.Credentials.OnePasswordUuid = txtUuid.Text;

            return true;
        }

        private void LoadSettings()
        {
            // Each combo is filled from its enum, with a predicate that matches the stored value,
            // so that entry becomes the initial selection.
            cbMode.PopulateLocalized<OnePasswordModeType>(value => value == connection.Credentials.OnePasswordMode);
            cbHost.PopulateLocalized<OnePasswordWebHostMode>(value => value == connection.Credentials.OnePasswordWebHostMode);
            cbRegion.PopulateLocalized<OnePasswordWebEndpoint>(value => value == connection.Credentials.OnePasswordWebEndpoint);

            txtUrl.Text = connection.Credentials.OnePasswordWebUrl;
            chkAccountSettings.Active = connection.Credentials.OnePasswordUseMyAccountSettings;
            txtUsername.Text = connection.Credentials.OnePasswordUsername;
            txtPassword.Text = connection.Credentials.OnePasswordDatabasePassword;
            chkAskPassword.Active = connection.Credentials.OnePasswordAlwaysPromptForPassword;
            txtSecretKey.Text = connection.Credentials.OnePasswordSecretKey;
            txtTitleWeb.Text = connection.Credentials.OnePasswordAccountName;
            chkPromptList.Active = connection.Credentials.PromptForCredential;
            txtDomainSearch.Text = connection.Credentials.OnePasswordWebDomainField;
            txtUuid.Text = connection.Credentials.OnePasswordUuid;
        }

        /// <summary>
        /// NotSet and IntegratedApplication both hide the whole grid and show the not-supported
        /// label. So the else branch runs only for other modes, where the integrated group is
        /// always hidden and the web group is shown for Web.
        /// </summary>
        private void OnModeChange(object sender, EventArgs args)
        {
            var mode = Mode;

            if (mode == OnePasswordModeType.NotSet || mode == OnePasswordModeType.IntegratedApplication)
            {
                grid.Visible = false;
                lblFeatureNotSupported.Visible = true;
            }
            else
            {
                grid.Visible = true;
                lblFeatureNotSupported.Visible = false;

                sgWeb.Widgets.ForEach(widget => { widget.Visible = mode == OnePasswordModeType.Web; });

                sgIntegrated.Widgets.ForEach(widget => { widget.Visible = mode == OnePasswordModeType.IntegratedApplication; });

                // The dependent handlers are called again with a null sender so that their
                // visibility and sensitivity match the new mode. None of them reads the sender.
                OnDatabaseChange(null, EventArgs.Empty);
                OnUseAccountSettingsToggle(null, EventArgs.Empty);
                OnHostChange(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With no active host, visibility is left as it was. Otherwise, for example, Web with
        /// SelfHostedServer shows the URL group and hides the region group, while Web with
        /// My1PasswordAccount does the reverse.
        /// </summary>
        private void OnHostChange(object sender, EventArgs args)
        {
            if (!cbHost.GetActiveIter(out var hostIter))
            {
                return;
            }

            var host = (OnePasswordWebHostMode)storeHost.GetValue(hostIter, 1);
            var mode = Mode;

            sgUrl.Widgets.ForEach(widget => { widget.Visible = host == OnePasswordWebHostMode.SelfHostedServer && mode == OnePasswordModeType.Web; });

            sgRegion.Widgets.ForEach(widget => { widget.Visible = host == OnePasswordWebHostMode.My1PasswordAccount && mode == OnePasswordModeType.Web; });
        }

        private void OnDatabaseChange(object sender, EventArgs args)
        {
            // Example: with prompt-with-list off and the mode Web, the button is enabled even when
            // the database text is empty. In other modes it needs a database path.
            butTitleIntegrated.Sensitive = !chkPromptList.Active && (Mode == OnePasswordModeType.Web || !string.IsNullOrEmpty(txtDatabase.Text));
        }

        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            sgAccountSettings.Widgets.ForEach(widget =>
            {
                // The account group is disabled only when the mode is Web and account settings are
                // checked.
                widget.Sensitive = Mode != OnePasswordModeType.Web || !chkAccountSettings.Active;
            });
        }

        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            // With ask-password checked, the stored password widgets are disabled because the
            // password will be asked for instead.
            sgPassword.Widgets.ForEach(widget => { widget.Sensitive = !chkAskPassword.Active; });
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            txtTitleIntegrated.Sensitive = txtTitleWeb.Sensitive = !chkPromptList.Active;
            // Here only the database text is tested, not the mode. So an empty database disables
            // the button even in Web mode, until OnDatabaseChange runs again.
            butTitleIntegrated.Sensitive = !chkPromptList.Active && !string.IsNullOrEmpty(txtDatabase.Text);
            butTitleWeb.Sensitive = !chkPromptList.Active;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var result = UIManager.ShowPasswordGenerator(true);
            // An empty generator result keeps the current password.
            txtPassword.Text = !string.IsNullOrEmpty(result) ? result : txtPassword.Text;
        }

        /// <summary>
        /// Opens a folder picker that starts in the user's profile folder and accepts only a
        /// non-blank selection. The dialog is destroyed after Run whatever the response.
        /// </summary>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            var fileChooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Ok);
            fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (fileChooser.Run() == (int)ResponseType.Ok && !string.IsNullOrWhiteSpace(fileChooser.Filename))
            {
                txtDatabase.Text = fileChooser.Filename;
            }

            fileChooser.Destroy();
        }

        /// <summary>
        /// Opens the keychain at the database path without a password when ask-password is checked
        /// or the password entry is empty. Otherwise it passes the entered password.
        /// </summary>
        private void OnBrowseKeyItem(object sender, EventArgs args)
        {
            OnePasswordManagement.Keychain keychain;
            var db = txtDatabase.Text;

            if (chkAskPassword.Active || string.IsNullOrEmpty(txtPassword.Text))
            {
                try
                {
                    keychain = OnePasswordService.GetKeyChain(db);
                }
                catch (Exception ex) when (ex is System.IO.DirectoryNotFoundException || ex is System.IO.FileNotFoundException)
                {
                    UIManager.ShowErrorMessage(MsgResources.OnePasswordUnableToOpenVaultPleaseMakeSureYourSettingsAreValid);
                    return;
                }
            }
            else
            {
                try
                {
                    keychain = OnePasswordService.GetKeyChain(db, txtPassword.Text);
                }
                catch (Exception ex) when (ex is System.IO.DirectoryNotFoundException || ex is System.IO.FileNotFoundException)
                {
                    UIManager.ShowErrorMessage(MsgResources.OnePasswordUnableToOpenVaultPleaseMakeSureYourSettingsAreValid);
                    return;
                }
            }

            // A null keychain ends the browse with no message.
            if (keychain == null)
            {
                return;
            }

            var result = UIService.ShowSelectOnePasswordEntry(db, keychain);

            if (result.Canceled)
            {
                return;
            }

            // The chosen entry's name and uuid fill the integrated title and uuid entries. They
            // reach Credentials only through Save.
            txtTitleIntegrated.Text = result.Name;
            txtUuid.Text = result.UuId;
        }

        /// <summary>
        /// Gathers the login values first. With account settings checked they come from the
        /// user-level settings, and if any of the three is empty the user is asked for them, with a
        /// cancel ending the browse. Otherwise they come from the entries, and the password is
        /// asked for when ask-password is checked.
        /// </summary>
        private void OnBrowseVaults(object sender, EventArgs args)
        {
            string username;
            string password;
            string secretKey;

            if (chkAccountSettings.Active)
            {
                //Ask information if empty
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordUsername) || string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordPassword) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.OnePasswordSecretKey))
                {
                    if (!UIService.ShowOnePasswordMyAccountSettings())
                    {
                        return;
                    }
                }

                // The settings are read again after the dialog, so values just entered there are
                // used.
                var settings = DataSourceManager.UserSettings;

                username = settings.OnePasswordUsername;
                password = settings.OnePasswordPassword;
                secretKey = settings.OnePasswordSecretKey;
            }
            else
            {
                username = txtUsername.Text;
                secretKey = txtSecretKey.Text;

                if (chkAskPassword.Active)
                {
                    password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, (Core.Graphics.IImage)ImageResources.CredentialOnePasswordLarge);
                }
                else
                {
                    password = txtPassword.Text;
                }
            }

            // A missing region row ends the browse before the uuid is touched. The region is read
            // here even when the host turns out to be self-hosted.
            if (!cbRegion.GetActiveIter(out var regionIter))
            {
                return;
            }

            var region = (OnePasswordWebEndpoint)storeRegion.GetValue(regionIter, 1);

            var uuid = txtUuid.Text;

            // A blank uuid is generated and written back to the entry so that Save stores the same
            // value used for this session.
            if (string.IsNullOrWhiteSpace(uuid))
            {
                uuid = PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid();
                txtUuid.Text = uuid;
            }

            if (!cbHost.GetActiveIter(out var hostIter))
            {
                return;
            }

            Session session = null;

            // The host decides which Initialize overload is used: the region for the hosted
            // account, or the entered URL for a self-hosted server. A self-hosted server with no
            // URL is refused before any login is tried.
            switch ((OnePasswordWebHostMode)storeHost.GetValue(hostIter, 1))
            {
                case OnePasswordWebHostMode.My1PasswordAccount:

                    session = OnePasswordManager.Initialize(username, password, secretKey, uuid, region);

                    if (session == null)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword), false);
                        return;
                    }

                    break;
                case OnePasswordWebHostMode.SelfHostedServer:

                    if (string.IsNullOrEmpty(txtUrl.Text))
                    {
                        UIService.ShowErrorMessage(MsgResources.TheUrlIsRequired, false);
                        return;
                    }

                    session = OnePasswordManager.Initialize(username, password, secretKey, uuid, txtUrl.Text);

                    if (session == null)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword), false);
                        return;
                    }

                    break;
            }

            var result = UIService.ShowSelectOnePasswordWebEntry(OnePasswordManager.Vaults, session);

            // On confirm, the account name goes into the web title entry. The account id and vault
            // id are written straight into Credentials, without waiting for Save.
            if (!result.Canceled)
            {
                txtTitleWeb.Text = result.Account.Name;
                connection.Credentials.OnePasswordAccountId = result.Account.Id;
                connection.Credentials.OnePasswordVaultID = result.VaultID;
            }
        }
    }
}

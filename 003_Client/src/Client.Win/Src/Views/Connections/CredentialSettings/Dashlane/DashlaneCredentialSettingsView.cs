/*
 * Edits the Dashlane part of a connection's credentials and lets the user pick a vault entry. The
 * constructor builds and translates the page, attaches show/hide toggles to the password and
 * device ID entries, and loads the stored values. Save validates, blanks the fields that the two
 * checkboxes make irrelevant, and then writes seven values to the connection. The browse handler
 * takes credentials from the user-level settings or from the entries, derives a device ID when
 * none is given, opens the vault and puts the picked entry's name and ID into the entries. The
 * toggle handlers enable or disable the widget group tied to each checkbox.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using PasswordManagerAccess.Dashlane;
using Remotedesktopmanager;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(DashlaneCredentialResolverConnectionTypeDescriptor))]
    public class DashlaneCredentialSettingsView : Grid, ISettingPage
    {
        /* UI BUILDER VARIABLES */

        [Builder.Object] private readonly Button butPasswordGeneratorDeviceID;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkPromptWithList;
        [Builder.Object] private readonly Entry txtAccountName;
        [Builder.Object] private readonly Entry txtAccountID;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtDeviceID;
        [Builder.Object] private readonly SizeGroup groupAlwaysPromptList;
        [Builder.Object] private readonly SizeGroup groupUseMyAccount;

        /* CLASS MEMBERS */

        private readonly Connection connection;
        private Account account;

        /* CONSTRUCTORS */

        #region Constructors

        public DashlaneCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.DashlaneCredentialSettingsView")) { }

        private DashlaneCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.connection = connection;

            // Each toggle wraps a widget taken from the builder and controls only the entry listed
            // for it. The connection is handed over through a property.
            PasswordVisibilityButton butPasswordVisibility = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), new[] { this.txtPassword }) { Connection = this.connection };
            PasswordVisibilityButton butDeviceIDVisibility = new PasswordVisibilityButton(builder.GetRawObject("butDeviceIDVisibility"), new[] { this.txtDeviceID }) { Connection = this.connection };

            LoadSettings();
        }

        #endregion

        /* PUBLIC METHODS */

        #region Public Methods

        public bool Save()
        {
            // Email is required unless use-my-account is on, and entry name is required unless
            // prompt-with-list is on. A failed check shows a message and returns false before
            // anything is changed.
            if (!this.chkUseMyAccount.Active && string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredDashlaneUsername);
                return false;
            }

            if (!this.chkPromptWithList.Active && string.IsNullOrEmpty(this.txtAccountName.Text))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredDashlaneEntryName);
                return false;
            }

            // Clearing happens in the widgets first, so the writes below store empty strings. For
            // example, with prompt-with-list on, the stored account name and ID both become empty.
            if (this.chkPromptWithList.Active)
            {
                this.txtAccountName.Text = string.Empty;
                this.txtAccountID.Text = string.Empty;
            }

            if (this.chkUseMyAccount.Active)
            {
                this.txtEmail.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.txtDeviceID.Text = string.Empty;
            }

            this.connection.Credentials.DashlaneAlwaysPromptWithList = this.chkPromptWithList.Active;
            this.connection.Credentials.DashlaneUseMyAccountSettings = this.chkUseMyAccount.Active;
            this.connection.Credentials.DashlaneUsername = this.txtEmail.Text;
            this.connection.Credentials.DashlanePassword = this.txtPassword.Text;
            this.connection.Credentials.DashlaneUKI = this.txtDeviceID.Text;
            this.connection.Credentials.DashlaneAccountName = this.txtAccountName.Text;
            this.connection.Credentials.DashlaneAccountID = this.txtAccountID.Text;

            return true;
        }

        #endregion

        /* PRIVATE METHODS */

        #region Private Methods

        private void LoadSettings()
        {
            this.txtEmail.Text = this.connection.Credentials.DashlaneUsername;
            this.txtPassword.Text = this.connection.Credentials.DashlanePassword;
            this.txtDeviceID.Text = this.connection.Credentials.DashlaneUKI;
            this.txtAccountName.Text = this.connection.Credentials.DashlaneAccountName;
            this.txtAccountID.Text = this.connection.Credentials.DashlaneAccountID;
            this.chkPromptWithList.Active = this.connection.Credentials.DashlaneAlwaysPromptWithList;
            this.chkUseMyAccount.Active = this.connection.Credentials.DashlaneUseMyAccountSettings;
        }

        #endregion

        /* GUI EVENTS */

        #region GUI Events

        private void OnButBrowseDashlaneAccounts(object sender, EventArgs args)
        {
            string username;
            string password;
            string deviceID;

            if (this.chkUseMyAccount.Active)
            {
                // If any of the three user-level values is empty, the settings dialog opens, and
                // declining it ends the browse.
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlaneUsername) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlanePassword) ||
                    string.IsNullOrEmpty(DataSourceManager.UserSettings.DashlaneUki))
                {
                    if (!UIService.ShowDashlaneMyAccountSettings())
                    {
                        return;
                    }
                }

                username = DataSourceManager.UserSettings.DashlaneUsername;
                password = DataSourceManager.UserSettings.DashlanePassword;
                deviceID = DataSourceManager.UserSettings.DashlaneUki;
            }
            else
            {
                username = this.txtEmail.Text;
                password = this.txtPassword.Text;
                deviceID = this.txtDeviceID.Text;
            }

            try
            {
                // When no device ID is given, one is derived from username and password. The
                // derived ID is not put into the device ID entry.
                if (string.IsNullOrEmpty(deviceID))
                {
                    deviceID = DashlaneHelper.GetDeviceID(username, password);
                }

                Account account = DashlaneHelper.BrowseVault(Vault.Open(username, password, deviceID, new DashlaneUI()));

                // A null result, meaning nothing was picked, leaves both entries unchanged.
                if (account == null) { return; }

                this.txtAccountName.Text = account.Name;
                this.txtAccountID.Text = account.Id;
            }
            catch (Exception e)
            {
                // Any exception from derivation, opening or browsing is reported with a generic
                // message, and its text is logged.
                UIManager.ShowErrorMessage(MsgResources.AnUnknownErrorOccuredPleaseCheckTheApplicationLogsForMoreInformation);
                LogManager.LogError(e.Message);
            }
        }

        private void OnUseMyAccountToggled(object sender, EventArgs args)
        {
            // Every widget in the group is disabled while the checkbox is on.
            this.groupUseMyAccount.Widgets.ForEach(widget => widget.Sensitive = !this.chkUseMyAccount.Active);
        }

        private void OnPromptWithListToggled(object sender, EventArgs args)
        {
            this.groupAlwaysPromptList.Widgets.ForEach(widget => widget.Sensitive = !this.chkPromptWithList.Active);
        }

        private void OnButGenerateDeviceID(object sender, EventArgs args)
        {
            // The ID is derived from the entries' current text, even while use-my-account is on.
            this.txtDeviceID.Text = DashlaneHelper.GetDeviceID(this.txtEmail.Text, this.txtPassword.Text);
        }

        private void OnButPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator();

            if (string.IsNullOrEmpty(password)) { return; }

            // Two buttons share this handler. The device ID button fills the device ID, and any
            // other sender fills the password. A cancelled or empty result changes neither.
            if (sender as Button == this.butPasswordGeneratorDeviceID)
            {
                this.txtDeviceID.Text = password;
            }
            else
            {
                this.txtPassword.Text = password;
            }
        }

        #endregion
    }
}

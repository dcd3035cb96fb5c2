/*
 * Edits the password-server credential settings of one connection on a Gtk notebook page built
 * from a builder definition. The constructor binds widgets and loads values from the connection's
 * Credentials. Save validates the widgets and then copies them back through CommitIntoConnection.
 * Browsing for a credential runs a partial validation and commits into a temporary
 * CredentialsConnection so the picker dialog can use the current, unsaved settings. The toggle
 * handlers enable or disable widget groups so that only the fields that apply stay editable, and
 * the guid field carries the picked entry from browse to save.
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
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using DaldevelLogger;
using Gdk;
using Gtk;
using SysIOPath = System.IO.Path;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor))]
    public class AuthAnvilCredentialSettingsView : Gtk.Notebook, ISettingPage
    {
        [Builder.Object] private readonly Entry txtServiceUrl;
        [Builder.Object] private readonly Entry txtCertificate;
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly SpinButton spinOrganizationId;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtPasscode;
        [Builder.Object] private readonly ComboBox cbCredentialsListMode;
        [Builder.Object] private readonly ListStore storeCredentialsListMode;
        [Builder.Object] private readonly Entry txtPrivateVaultKey;
        [Builder.Object] private readonly SizeGroup sgAccountSettings;
        [Builder.Object] private readonly SizeGroup sgPrivateVaultKey;
        [Builder.Object] private readonly Entry txtCredential;
        [Builder.Object] private readonly CheckButton chkPromptWithList;
        [Builder.Object] private readonly SizeGroup sgPromptWithList;
        /// <summary>
        /// Credentials of this connection are read once at construction and written only by a
        /// successful Save.
        /// </summary>
        private readonly Connection connection;

        /// <summary>
        /// Identifier of the chosen entry; no widget shows it, so only LoadSettings and
        /// OnCredentialBrowse change it, and full validation requires it unless prompting with a
        /// list.
        /// </summary>
        private string guid;

        public AuthAnvilCredentialSettingsView(Connection connection) : this(connection, Client.Helpers.BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.AuthAnvilCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect must run first: it fills the Builder.Object fields and hooks the handlers,
        /// and LoadSettings below reads those fields.
        /// </summary>
        private AuthAnvilCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);
            
            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawObject("butPasscodeVisibility"), new[] { txtPasscode }) { Connection = this.connection };
            new PasswordVisibilityButton(builder.GetRawObject("butKeyVisibility"), new[] { txtPrivateVaultKey }) { Connection = this.connection };

            LoadSettings();
        }
        
        /// <summary>
        /// Returns false and leaves the stored credentials untouched when any check fails;
        /// ValidateSettings has already shown the error.
        /// </summary>
        public bool Save()
        {
            if (!ValidateSettings())
            {
                return false;
            }

            CommitIntoConnection(connection.Credentials);

            return true;
        }

        private void LoadSettings()
        {
            txtServiceUrl.Text = connection.Credentials.AuthAnvilPasswordServerWebUrl;
            txtCertificate.Text = connection.Credentials.AuthAnvilPasswordServerCertificatePath;
            // The checkbox comes from whether a username is stored, not from UseMyAccountSettings:
            // a null or empty username checks it.
            chkUseAccountSettings.Active = string.IsNullOrEmpty(connection.Credentials.AuthAnvilPasswordServerUsername);
            spinOrganizationId.Value = connection.Credentials.AuthAnvilPasswordServerOrganizationID;
            txtEmail.Text = connection.Credentials.AuthAnvilPasswordServerUsername;
            txtPasscode.Text = connection.Credentials.AuthAnvilPasswordServerPassword;
            txtPrivateVaultKey.Text = connection.Credentials.AuthAnvilPasswordServerPrivateVaultKey;
            // A null name becomes an empty string so the entry always gets a value.
            txtCredential.Text = connection.Credentials.AuthAnvilPasswordServerCredentialName ?? string.Empty;
            guid = connection.Credentials.AuthAnvilPasswordServerPasswordGuid;
            chkPromptWithList.Active = connection.Credentials.PromptForCredential;

            // Selects the list-mode row whose value equals the stored mode.
            cbCredentialsListMode.PopulateLocalized<AuthAnvilPasswordServerListMode>(value => value == connection.Credentials.AuthAnvilPasswordServerListMode);

        }

        /// <summary>
        /// Shared by Save, which writes the real credentials, and OnCredentialBrowse, which writes
        /// a temporary object; a null target is left alone.
        /// </summary>
        private void CommitIntoConnection(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection == null)
            {
                return;
            }

            credentialsConnection.AuthAnvilPasswordServerWebUrl = txtServiceUrl.Text;
            credentialsConnection.AuthAnvilPasswordServerCertificatePath = txtCertificate.Text;

            credentialsConnection.UseMyAccountSettings = chkUseAccountSettings.Active;

            if (!credentialsConnection.UseMyAccountSettings)
            {
                credentialsConnection.AuthAnvilPasswordServerOrganizationID = spinOrganizationId.ValueAsInt;
                credentialsConnection.AuthAnvilPasswordServerUsername = txtEmail.Text;
                credentialsConnection.AuthAnvilPasswordServerPassword = txtPasscode.Text;

                // With no active row the target keeps its current list mode, which for a new
                // CredentialsConnection is its default.
                if (cbCredentialsListMode.GetActiveIter(out var iter))
                {
                    credentialsConnection.AuthAnvilPasswordServerListMode = (AuthAnvilPasswordServerListMode)storeCredentialsListMode.GetValue(iter, 1);
                }

                // The vault key is stored only for non-Public modes, so switching to Public clears
                // any earlier key.
                credentialsConnection.AuthAnvilPasswordServerPrivateVaultKey = credentialsConnection.AuthAnvilPasswordServerListMode == AuthAnvilPasswordServerListMode.Public
                    ? string.Empty
                    : txtPrivateVaultKey.Text;
            }
            else
            {
                // Using account settings resets the per-connection values to fixed defaults:
                // organization 1, empty username, password and key, Public mode.
                credentialsConnection.AuthAnvilPasswordServerOrganizationID = 1;
                credentialsConnection.AuthAnvilPasswordServerUsername = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerPassword = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerPrivateVaultKey = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerListMode = AuthAnvilPasswordServerListMode.Public;
            }

            credentialsConnection.PromptForCredential = chkPromptWithList.Active;
            credentialsConnection.AuthAnvilPasswordServerCredentialName = txtCredential.Text;
            credentialsConnection.AuthAnvilPasswordServerPasswordGuid = guid;
            
            // Clean the entry 
            if (credentialsConnection.PromptForCredential)
            {
                // Prompting with a list means no fixed entry, so the name and guid just written
                // are replaced with null.
                credentialsConnection.AuthAnvilPasswordServerCredentialName = null;
                credentialsConnection.AuthAnvilPasswordServerPasswordGuid = null;
            }
        }

        /// <summary>
        /// Checks run in order and only the first failure is shown. The certificate path is
        /// required even with account settings on. With partial true, the final guid check is
        /// skipped because browsing is what sets it.
        /// </summary>
        private bool ValidateSettings(bool partial = false)
        {
            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtServiceUrl.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtCertificate.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheCertificateFilePathIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (!chkUseAccountSettings.Active && string.IsNullOrEmpty(txtPasscode.Text))
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return false;
            }

            // The vault key is required only when a row is active, account settings are off and
            // the mode is not Public.
            if (!chkUseAccountSettings.Active && cbCredentialsListMode.GetActiveIter(out var iter) &&
                (AuthAnvilPasswordServerListMode)storeCredentialsListMode.GetValue(iter, 1) != AuthAnvilPasswordServerListMode.Public &&
                string.IsNullOrEmpty(txtPrivateVaultKey.Text))
            {
                UIService.ShowErrorMessage(MsgResources.PrivateVaultKeyIsRequired);
                return false;
            }

            if (partial)
            {
                return true;
            }

            if (!chkPromptWithList.Active && string.IsNullOrEmpty(guid))
            {
                UIService.ShowErrorMessage(MsgResources.CredentialIsRequired);
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Opens a file chooser in the user's profile folder, filtered to the certificate
        /// extensions; only Accept copies the path, and the dialog is destroyed either way.
        /// </summary>
        private void OnCertificateBrowse(object sender, EventArgs args)
        {
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter()
            };

            dialog.SetCurrentFolder(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(FilterConsts.CERTIFICATE_FILTER, ext => dialog.Filter.AddPattern("*." + ext));

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                txtCertificate.Text = dialog.Filename;
            }

            dialog.Destroy();
        }

        /// <summary>
        /// Partial validation is used because no entry has been picked yet; the temporary object
        /// keeps the real credentials unchanged until Save.
        /// </summary>
        private void OnCredentialBrowse(object sender, EventArgs args)
        {
            if (!ValidateSettings(true))
            {
                return;
            }

            var conn = new CredentialsConnection();
            CommitIntoConnection(conn);

            var result = UIService.ShowSelectAuthAnvilEntry(conn);

            // Overwrites the previous selection with the value and description from the dialog
            // result.
            guid = result.CredentialDynamicParameter.Value;
            txtCredential.Text = result.CredentialDynamicParameter.Description;
        }

        /// <summary>
        /// Runs the full validation only to show an error if one exists; the result is not used.
        /// </summary>
        private void OnCredentialRefresh(object sender, EventArgs args)
        {
            ValidateSettings();
        }
        
        private void OnValidate(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// An empty or null result, for example when nothing is generated, leaves the passcode as
        /// it was.
        /// </summary>
        private void OnPasscodeGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            if (!string.IsNullOrEmpty(password))
            {
                txtPasscode.Text = password;
            }
        }

        private void OnKeyGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            if (!string.IsNullOrEmpty(password))
            {
                txtPrivateVaultKey.Text = password;
            }
        }

        /// <summary>
        /// The vault key widgets are enabled only when the mode is not Public and account settings
        /// are off; with no active row nothing changes.
        /// </summary>
        private void OnCredentialListModeChange(object sender, EventArgs args)
        {
            if (!cbCredentialsListMode.GetActiveIter(out var iter))
            {
                return;
            }

            sgPrivateVaultKey.Widgets.ForEach(widget => widget.Sensitive = (AuthAnvilPasswordServerListMode)storeCredentialsListMode.GetValue(iter, 1) != AuthAnvilPasswordServerListMode.Public && !chkUseAccountSettings.Active);
        }

        /// <summary>
        /// The list-mode handler is called again because vault key sensitivity also depends on this
        /// checkbox.
        /// </summary>
        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            sgAccountSettings.Widgets.ForEach(widget => widget.Sensitive = !chkUseAccountSettings.Active);
            OnCredentialListModeChange(null, EventArgs.Empty);
        }

        /// <summary>
        /// Picking a fixed credential is disabled while prompting with a list.
        /// </summary>
        private void OnAlwaysPromptWithListToggle(object sender, EventArgs args)
        {
            sgPromptWithList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptWithList.Active);
        }
    }
}

/*
 * Edits one Connection's secret server credential settings on a Gtk notebook built from a UI
 * definition. LoadSettings fills the widgets and picks one of three lookup methods, AdHoc,
 * DropDown or SecretName, from the stored values. Save validates according to that method, blanks
 * the fields the method does not use, and writes everything back to connection.Credentials. The
 * chosen secret is held in the secretId field: the browse dialog sets it, and
 * CheckSecretServerSecretId confirms it and refreshes the template and name boxes. Connection
 * checks open a SecretServerReader on a temporary CredentialsConnection built from the server,
 * domain and user widgets, with variables expanded.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Action = System.Action;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(SecretServerCredentialResolverConnectionTypeDescriptor))]
    public class SecretServerCredentialSettingsView : Notebook, ISettingPage
    {
        [Builder.Object] private readonly Entry txtURL;
        [Builder.Object] private readonly Entry txtOrganization;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly CheckButton chkUseAccountSettings;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly CheckButton chkUseRadius;

        /// <summary>
        /// Lookup method combo; column 1 of storeLookUp holds the SecretServerCredentialMethod
        /// value that Save and OnLookUpChange read.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbLookUp;
        [Builder.Object] private readonly ListStore storeLookUp;

        /// <summary>
        /// Shows the "template" page for DropDown or the "name" page for SecretName, and is hidden
        /// for AdHoc, as set in OnLookUpChange.
        /// </summary>
        [Builder.Object] private readonly Stack stack;
        [Builder.Object] private readonly Entry txtTemplate;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Button butTestSettings;
        [Builder.Object] private readonly SizeGroup sgTemplate;


        [Builder.Object] private readonly Entry txtSecretName;

        /// <summary>
        /// Credential mode combo; column 1 of storeMode holds the SecretServerCredentialMode, and
        /// gridMode with the three credential entries below is shown only for PrivateKey.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly ListStore storeMode;
        [Builder.Object] private readonly Grid gridMode;
        [Builder.Object] private readonly Entry txtUsernameCredential;
        [Builder.Object] private readonly Entry txtDomainCredential;
        [Builder.Object] private readonly Entry txtPasswordCredential;

        [Builder.Object] private readonly CheckButton chkTrim;
        [Builder.Object] private readonly Entry txtUsernameField;
        [Builder.Object] private readonly Entry txtDomainField;
        [Builder.Object] private readonly Entry txtPasswordField;

        private readonly Connection connection;

        public SecretServerCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.SecretServerCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Secret chosen through OnTemplateBrowse, held as text. Save stores it as
        /// SecretServerSecretId and blanks it for the SecretName and AdHoc methods.
        /// </summary>
        private string secretId = string.Empty;

        private SecretServerCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Ties the visibility toggle button from the UI file to the private key password
            // entry.
            var passwordButton = new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPasswordCredential) { Connection = this.connection };

            LoadSettings();
        }

        /// <summary>
        /// Returns false with no message when no lookup method is active. The checks run in order:
        /// URL, then the secret name for SecretName, then an existing secret for DropDown, then a
        /// live connection for every method but AdHoc. The first failure stops the save before
        /// anything is written.
        /// </summary>
        public bool Save()
        {
            if (!this.cbLookUp.GetActiveIter(out TreeIter lookupIter))
            {
                return false;
            }

            SecretServerCredentialMethod lookUp = (SecretServerCredentialMethod)this.storeLookUp.GetValue(lookupIter, 1);

            if (String.IsNullOrEmpty(txtURL.Text))
            {
                UIService.ShowValidationMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (lookUp == SecretServerCredentialMethod.SecretName && String.IsNullOrEmpty(txtSecretName.Text))
            {
                UIService.ShowValidationMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.ASecretNameIsRequired);
                txtSecretName.IsFocus = true;
                return false;
            }

            if (lookUp == SecretServerCredentialMethod.DropDown && !CheckSecretServerSecretId())
            {
                return false;
            }

            // For DropDown this opens a second reader after CheckSecretServerSecretId has already
            // connected; SecretName gets its only connection test here.
            if (lookUp != SecretServerCredentialMethod.AdHoc && !CheckSecretServerConnection())
            {
                return false;
            }

            // With account settings in use, an empty user name is stored for the connection.
            if (chkUseAccountSettings.Active)
            {
                txtUsername.Text = string.Empty;
            }

            // Blanks the values of the methods not chosen so the stored state matches the rule
            // LoadSettings uses to pick the method next time. Only AdHoc sets PromptForCredential,
            // only SecretName keeps a filter, and only DropDown keeps secretId with its template
            // and name.
            switch (lookUp)
            {
                case SecretServerCredentialMethod.DropDown:
                    txtSecretName.Text = string.Empty;
                    this.connection.Credentials.PromptForCredential = false;
                    break;
                case SecretServerCredentialMethod.SecretName:
                    txtTemplate.Text = string.Empty;
                    txtName.Text = string.Empty;
                    this.secretId = string.Empty;
                    this.connection.Credentials.PromptForCredential = false;
                    break;
                case SecretServerCredentialMethod.AdHoc:
                    txtTemplate.Text = string.Empty;
                    txtName.Text = string.Empty;
                    this.secretId= string.Empty;
                    txtSecretName.Text = string.Empty;
                    this.connection.Credentials.PromptForCredential = true;
                    break;
            }


            this.connection.Credentials.SecretServerWebUrl = txtURL.Text;
            this.connection.Credentials.SecretServerOrganization = txtOrganization.Text;
            this.connection.Credentials.SecretServerDomain = txtDomain.Text;
            this.connection.Credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            this.connection.Credentials.SecretServerUsername = txtUsername.Text;
            this.connection.Credentials.SecretServerUseRadiusPassword = chkUseRadius.Active;

            // If no mode row is active, the stored mode is left unchanged.
            if (this.cbMode.GetActiveIter(out TreeIter iter))
            {
                this.connection.Credentials.SecretServerCredentialMode = (SecretServerCredentialMode)this.storeMode.GetValue(iter, 1);
            }

            this.connection.Credentials.SecretServerTemplate = txtTemplate.Text;
            this.connection.Credentials.SecretServerName = txtName.Text;
            this.connection.Credentials.SecretServerFilter = txtSecretName.Text;

            this.connection.Credentials.SecretServerPrivateKeyModeUsername = txtUsernameCredential.Text;
            this.connection.Credentials.SecretServerPrivateKeyModeDomain = txtDomainCredential.Text;
            this.connection.Credentials.SecretServerPrivateKeyModePassword = txtPasswordCredential.Text;

            this.connection.Credentials.SecretServerTrimMachineDomainAfterFirstDot = chkTrim.Active;
            this.connection.Credentials.SecretServerUsernameField = txtUsernameField.Text;
            this.connection.Credentials.SecretServerDomainField = txtDomainField.Text;
            this.connection.Credentials.SecretServerPasswordField = txtPasswordField.Text;

            this.connection.Credentials.SecretServerSecretId = this.secretId;

            return true;
        }

        private void LoadSettings()
        {
            txtURL.Text = connection.Credentials.SecretServerWebUrl;
            txtOrganization.Text = connection.Credentials.SecretServerOrganization;
            txtDomain.Text = connection.Credentials.SecretServerDomain;
            chkUseAccountSettings.Active = this.connection.Credentials.UseMyAccountSettings;
            chkUseRadius.Active = this.connection.Credentials.SecretServerUseRadiusPassword;

            // An empty stored user name falls back to the user's own SecretServerUsername and
            // ticks the account settings box only when that setting is non-empty, overriding the
            // value set above. For example, a blank connection name with a user setting of "svc"
            // shows "svc" with the box ticked.
            if (String.IsNullOrEmpty(this.connection.Credentials.SecretServerUsername))
            {
                txtUsername.Text = DataSourceService.UserSettings.SecretServerUsername;
                this.chkUseAccountSettings.Active = !String.IsNullOrEmpty(DataSourceService.UserSettings.SecretServerUsername);
            }
            else
            {
                txtUsername.Text = this.connection.Credentials.SecretServerUsername;
            }

            // Prompting, or an empty secret ID together with an empty filter, gives AdHoc;
            // otherwise an empty filter gives DropDown and a non-empty one gives SecretName. For
            // example, ID "12" with an empty filter and no prompting selects DropDown.
            SecretServerCredentialMethod lookUp = SecretServerCredentialMethod.SecretName;
            if (connection.Credentials.PromptForCredential || (string.IsNullOrEmpty(this.connection.Credentials.SecretServerSecretId) && string.IsNullOrEmpty(this.connection.Credentials.SecretServerFilter)))
            {
                lookUp = SecretServerCredentialMethod.AdHoc;
            }
            else
            {
                if (string.IsNullOrEmpty(this.connection.Credentials.SecretServerFilter))
                {
                    lookUp = SecretServerCredentialMethod.DropDown;
                }
            }
                
            // The predicate picks which enum value becomes the active entry.
            EnumHelper.PopulateLocalized<SecretServerCredentialMethod>(cbLookUp, (value) => value == lookUp);
            txtTemplate.Text = this.connection.Credentials.SecretServerTemplate;
            txtName.Text = this.connection.Credentials.SecretServerName;
            txtSecretName.Text = this.connection.Credentials.SecretServerFilter;

            EnumHelper.PopulateLocalized<SecretServerCredentialMode>(cbMode, (value) => value == this.connection.Credentials.SecretServerCredentialMode);
            txtUsernameCredential.Text = this.connection.Credentials.SecretServerPrivateKeyModeUsername;
            txtDomainCredential.Text = this.connection.Credentials.SecretServerPrivateKeyModeDomain;
            txtPasswordCredential.Text = this.connection.Credentials.SecretServerPrivateKeyModePassword;

            chkTrim.Active = this.connection.Credentials.SecretServerTrimMachineDomainAfterFirstDot;
            txtUsernameField.Text = this.connection.Credentials.SecretServerUsernameField;
            txtDomainField.Text = this.connection.Credentials.SecretServerDomainField;
            txtPasswordField.Text = this.connection.Credentials.SecretServerPasswordField;

            this.secretId = this.connection.Credentials.SecretServerSecretId;
        }

        /// <summary>
        /// Returns true only when the server is reachable and secretId names an existing secret,
        /// and in that case refreshes the template and name boxes from the server. An unreachable
        /// server shows the connection error. An empty or unknown ID shows the "choose a valid
        /// entry" error after the reader is disposed.
        /// </summary>
        private bool CheckSecretServerSecretId()
        {
            CredentialsConnection credentials = new CredentialsConnection();
            credentials.SecretServerWebUrl = txtURL.Text;
            credentials.SecretServerOrganization = txtOrganization.Text;
            // Domain and user name may contain variables, which are expanded before connecting;
            // URL and organization are used as typed.
            credentials.SecretServerDomain = VariableManager.ExpandVariables(txtDomain.Text);
            credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            credentials.SecretServerUsername = VariableManager.ExpandVariables(txtUsername.Text);
            credentials.SecretServerUseRadiusPassword = this.chkUseRadius.Active;

            using (SecretServerReader reader = new SecretServerReader(credentials))
            {
                if (!reader.Proxy.IsConnected)
                {
                    UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToValidateConnectionSettings);
                    return false;
                }

                if (!string.IsNullOrEmpty(this.secretId) && reader.Proxy.IsSecretIdExists(this.secretId))
                {
                    txtTemplate.Text = reader.Proxy.GetTemplate(this.secretId);
                    txtName.Text = reader.Proxy.GetName(this.secretId);
                    return true;
                }
            }

            UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.YouHaveToChooseValidEntryInTheDatabase);
            return false;
        }

        /// <summary>
        /// Uses the same temporary credentials as CheckSecretServerSecretId but only tests that the
        /// reader connects. The using block disposes the reader on both paths.
        /// </summary>
        private bool CheckSecretServerConnection()
        {
            CredentialsConnection credentials = new CredentialsConnection();
            credentials.SecretServerWebUrl = txtURL.Text;
            credentials.SecretServerOrganization = txtOrganization.Text;
            credentials.SecretServerDomain = VariableManager.ExpandVariables(txtDomain.Text);
            credentials.UseMyAccountSettings = chkUseAccountSettings.Active;
            credentials.SecretServerUsername = VariableManager.ExpandVariables(txtUsername.Text);
            credentials.SecretServerUseRadiusPassword = this.chkUseRadius.Active;

            using (SecretServerReader reader = new SecretServerReader(credentials))
            {
                if (!reader.Proxy.IsConnected)
                {
                    UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToValidateConnectionSettings);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Opens the selection dialog with the current connection settings; a null entry means
        /// nothing was chosen.
        /// </summary>
        private void OnTemplateBrowse(object sender, EventArgs args)
        {
            CredentialsConnection credentials = new CredentialsConnection
            {
                SecretServerWebUrl = txtURL.Text,
                SecretServerOrganization = txtOrganization.Text,
                SecretServerDomain = VariableManager.ExpandVariables(txtDomain.Text),
                UseMyAccountSettings = chkUseAccountSettings.Active,
                SecretServerUsername = VariableManager.ExpandVariables(txtUsername.Text),
                SecretServerUseRadiusPassword = this.chkUseRadius.Active
            };

            SecretServerEntry entry = UIService.ShowSelectSecretServerEntry(credentials, null);

            if (entry == null)
            {
                return;
            }

            // secretId is set before the check, so it stays set even when
            // CheckSecretServerSecretId then reports an error.
            this.secretId = entry.SecretId.ToString();
            CheckSecretServerSecretId();
         
        }

        private void OnHelp(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl("https://help.vendor.example/credentials_secretserver.htm", TrackingManager.CampaignHelp);
        }

        /// <summary>
        /// On failure the user sees two messages: the one from CheckSecretServerSecretId, then this
        /// one.
        /// </summary>
        private void OnTestSettings(object sender, EventArgs args)
        {
            if (!CheckSecretServerSecretId())
            {
                UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToConnectOrTheSecretDoesNotExist);
                return;
            }

            UIService.ShowMessage(MsgResources.TestSuccessful);
        }

        private void OnModeChange(object sender, EventArgs args)
        {

            if (!this.cbMode.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            SecretServerCredentialMode mode = (SecretServerCredentialMode)this.storeMode.GetValue(iter, 1);

            // The private key grid shows only for PrivateKey; other modes hide it, but Save still
            // writes its three values.
            this.gridMode.Visible = mode == SecretServerCredentialMode.PrivateKey;
        }

        /// <summary>
        /// AdHoc hides the whole stack because no secret is looked up; the other two methods show
        /// their own page without animation.
        /// </summary>
        private void OnLookUpChange(object sender, EventArgs args)
        {
            if (!this.cbLookUp.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            SecretServerCredentialMethod credentialMethod = (SecretServerCredentialMethod)this.storeLookUp.GetValue(iter, 1);
            if (credentialMethod == SecretServerCredentialMethod.AdHoc)
            {
                this.stack.Visible = false;
                return;
            }

            this.stack.Visible = true;
            this.stack.SetVisibleChildFull(credentialMethod == SecretServerCredentialMethod.DropDown ? "template" : "name", StackTransitionType.None);
        }

        /// <summary>
        /// The user name entry is disabled while account settings are used, since Save blanks it
        /// then.
        /// </summary>
        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            txtUsername.Sensitive = !chkUseAccountSettings.Active;
        }

        /// <summary>
        /// The test button needs both template and name, which come from loaded values or a
        /// successful CheckSecretServerSecretId.
        /// </summary>
        private void OnTemplateChange(object sender, EventArgs args)
        {
            this.butTestSettings.Sensitive = !string.IsNullOrEmpty(this.txtTemplate.Text) && !string.IsNullOrEmpty(this.txtName.Text);
        }

        /// <summary>
        /// Enables the template group only when there is a URL and either a user name or the
        /// account settings box, the same values the browse and check calls pass to the reader.
        /// </summary>
        private void OnInfoChanged(object sender, EventArgs args)
        {
            bool sensitive = !string.IsNullOrEmpty(txtURL.Text) && (!string.IsNullOrEmpty(txtUsername.Text) || this.chkUseAccountSettings.Active);

            this.sgTemplate.Widgets.ForEach(widget =>
            {
                widget.Sensitive = sensitive; 
            });
            
        }
    }
}

/*
 * Edits the web-login part of a data entry connection in a GTK grid built from a builder UI
 * definition. The constructor binds widgets and handlers, then LoadSettings copies the
 * connection's DataEntry values into the widgets and fills the credential list. Save later copies
 * those values back and returns false when either combo box has no active row. The event handlers
 * open modal dialogs and write accepted results straight into the same DataEntry, so those changes
 * land on the connection even if Save is never called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryWebConnectionTypeDescriptor))]
    public class WebDataEntrySettingsView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly Entry txtWebsite;

        [Builder.Object]
        private readonly CheckButton chkUseCredentialRepository;

        [Builder.Object]
        private readonly ComboBox cbCredentialRepository;

        /// <summary>
        /// Column 0 holds the display name and column 1 the credential Connection object itself, as
        /// appended in LoadSettings; Save reads column 1 back.
        /// </summary>
        [Builder.Object]
        private readonly ListStore credentialRepositoryStore;
        
        [Builder.Object]
        private readonly Entry txtUsername;

        [Builder.Object]
        private readonly Entry txtDomain;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly CheckButton chkEnableBrowserExtensionLink;

        [Builder.Object]
        private readonly ComboBox cbCompareType;

        /// <summary>
        /// Column 1 holds the BrowserExtensionLinkerCompareType value that Save casts back.
        /// </summary>
        [Builder.Object]
        private readonly ListStore compareTypeStore;

        [Builder.Object]
        private readonly Entry txtRegex;
        
        [Builder.Object]
        private readonly SizeGroup sgRegex;

        /// <summary>
        /// Shared with the password visibility button and the dialogs; every edit goes into its
        /// DataEntry in place.
        /// </summary>
        private readonly Connection connection;

        public WebDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.WebDataEntrySettingsView"))
        {
        }

        private WebDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills the Builder.Object fields and hooks up the handlers in the Events
            // region, so it must run before any of those fields is touched below.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.connection = connection;
            
            new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, this.txtPassword);
            var passwordVisibility = new PasswordVisibilityButton(builder.GetObject("butPasswordVisibility").Handle, this.txtPassword)
            {
                Connection = this.connection
            };

            // Runs last because it writes into the widgets that Autoconnect has just bound.
            this.LoadSettings();
        }

        public bool Save()
        {
            // When the data entry has no Web connection type info, the form's username, domain and
            // password, the two check boxes and the stored HTML element names are reset before the
            // copy below, so the cleared values are what gets saved.
            if (this.connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Web) == null)
            {
                this.txtUsername.Text = string.Empty;
                this.txtDomain.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.chkEnableBrowserExtensionLink.Active = true;
                this.chkUseCredentialRepository.Active = false;
                
                this.connection.DataEntry.WebPasswordHtmlElementName = string.Empty;
                this.connection.DataEntry.WebUsernameHtmlElementName = string.Empty;
                this.connection.DataEntry.WebSubmitHtmlElementName = string.Empty;
            }

            // The URL is written before the combo box check, so a false return still leaves the
            // new URL on the connection.
            this.connection.DataEntry.Url = this.txtWebsite.Text;            
            if (!this.cbCredentialRepository.GetActiveIter(out var iter))
            {
                return false;
            }
            // Using Credential Repository.
            if (this.chkUseCredentialRepository.Active)
            {
                // Column 1 holds the Connection appended in LoadSettings; its ID is stored as a
                // string so LoadSettings can match it through ToString on the next load.
                var credential = (Connection)this.credentialRepositoryStore.GetValue(iter, 1);
                this.connection.DataEntry.CredentialConnectionID = credential.ID.ToString();
            }
            else
            {
                this.connection.DataEntry.CredentialConnectionID = null;
                this.connection.DataEntry.WebUserName = null;
                this.connection.DataEntry.WebDomain = null;
                this.connection.DataEntry.WebPassword = null;
            }
            
            // The text boxes are copied whether or not the credential repository check box is on.
            this.connection.DataEntry.WebUserName = this.txtUsername.Text;
            this.connection.DataEntry.WebDomain = this.txtDomain.Text;
            this.connection.DataEntry.WebPassword = this.txtPassword.Text;            
            this.connection.DataEntry.WebEnableWebBrowserExtension = this.chkEnableBrowserExtensionLink.Active;
            this.connection.DataEntry.WebRegularExpression = this.txtRegex.Text;

            // A missing compare-type selection returns false after every other field has already
            // been written.
            if (!this.cbCompareType.GetActiveIter(out var compareTypeIter))
            {
                return false;
            }
            
            this.connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb = (BrowserExtensionLinkerCompareType) this.compareTypeStore.GetValue(compareTypeIter, 1);
            
            return true;
        }

        private void LoadSettings()
        {                                              
            this.txtWebsite.Text = this.connection.DataEntry.Url;              
            
            // The check box is on exactly when a credential ID is stored, whatever that ID refers
            // to.
            this.chkUseCredentialRepository.Active = !string.IsNullOrEmpty(this.connection.DataEntry.CredentialConnectionID);
            
            var credentials = new List<Connection>();

            // A placeholder credential with an empty Guid and the prompt-on-connection label is
            // added to the list and then sorted together with the real credentials.
            var selectNewCredentialEntry = ConnectionService.CreateConnectionInstance(ConnectionType.Credential, false);
            selectNewCredentialEntry.ID = Guid.Empty;
            selectNewCredentialEntry.Name = "--- " + UIResources.lblPromptOnConnection + " ---";
            credentials.Add(selectNewCredentialEntry);
            
            ConnectionService.CredentialsAndCredentialDataEntries.ForEach(credential => credentials.Add(credential));
            // Ordinal comparison puts the dash prefix, character U+002D, ahead of names starting
            // with letters or digits, so "--- ... ---" sorts before "Admin".
            credentials.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));

            foreach (var credential in credentials)
            {
                var iter = this.credentialRepositoryStore.AppendValues(credential.NameFull, credential);
                
                // If several rows carried the same ID, the last matching row would end up active,
                // since each match calls SetActiveIter again.
                if (credential.ID.ToString() == this.connection.DataEntry.CredentialConnectionID)
                {
                    this.cbCredentialRepository.SetActiveIter(iter);
                }
            }
            
            // No row matched the stored ID, for example when none is stored, so the first sorted
            // row is selected and Save's first GetActiveIter check can succeed.
            if (this.cbCredentialRepository.Active < 0)
            {
                this.cbCredentialRepository.Active = 0;
            }
            
            this.txtUsername.Text = this.connection.DataEntry.WebUserName;      
            this.txtDomain.Text = this.connection.DataEntry.WebDomain;      
            this.txtPassword.Text = this.connection.DataEntry.WebPassword;

            this.chkEnableBrowserExtensionLink.Active = this.connection.DataEntry.WebEnableWebBrowserExtension;
            // Fills the compare-type combo box and selects the entry equal to the stored value.
            EnumHelper.PopulateLocalized<BrowserExtensionLinkerCompareType>(this.cbCompareType, value => value == this.connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb);
            
            this.txtRegex.Text = this.connection.DataEntry.WebRegularExpression;
        }

        #region Events

        /// <summary>
        /// Keeps the current password when the generator returns null or an empty string.
        /// </summary>
        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var generatedPassword = UIManager.ShowPasswordGenerator(true);
            txtPassword.Text = !string.IsNullOrEmpty(generatedPassword)
                ? generatedPassword
                : txtPassword.Text;
        }

        private void OnUseCredentialRepositoryChange(object sender, EventArgs args)
        {
            this.cbCredentialRepository.Sensitive = this.chkUseCredentialRepository.Active;
        }

        private void OnVisitWebsite(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser(this.txtWebsite.Text);
        }
        
        /// <summary>
        /// Changes are written back only on Ok; the window is destroyed whatever the response.
        /// </summary>
        private void OnEquivalentUrls(object sender, EventArgs args)
        {
            var window = new EquivalentUrlsWindow(this.connection.DataEntry.EquivalentUrlItems);
            if (window.Run() == (int)ResponseType.Ok)
            {
                this.connection.DataEntry.EquivalentUrlItems = window.EquivalentUrlItems;
            }
            window.Destroy();
        }

        private void OnSecurityQuestions(object sender, EventArgs args)
        {
            // The window receives the connection itself and its response is ignored, so any edits
            // it makes go directly to the connection.
            var window = new WebDataEntrySecurityQuestionsWindow(this.connection);
            window.Run();
            window.Destroy();
        }
        
        private void OnOTP(object sender, EventArgs args)
        {
            // The four OTP settings are passed in and copied back together only when the dialog
            // returns Ok, so Cancel leaves all of them unchanged.
            var window = new OTPSettingsWindow(false) { OTPKey = this.connection.DataEntry.WebOTPKey, OTPTimeStep = this.connection.DataEntry.WebOTPTimeStep, OTPCodeSize = this.connection.DataEntry.WebOTPCodeSize, OTPHashAlgorithm = this.connection.DataEntry.WebOTPHashAlgorithm};
            if (window.Run() == (int)ResponseType.Ok)
            {
                this.connection.DataEntry.WebOTPKey = window.OTPKey;
                this.connection.DataEntry.WebOTPTimeStep = window.OTPTimeStep;
                this.connection.DataEntry.WebOTPCodeSize = window.OTPCodeSize;
                this.connection.DataEntry.WebOTPHashAlgorithm = window.OTPHashAlgorithm;
            }
            window.Destroy();
        }

        private void OnMoreSettings(object sender, EventArgs args)
        {
            // The advanced window is seeded with the browser application, the HTML element names
            // and the custom autofill items; on Ok all eight values are copied back, otherwise
            // none of them.
            var window = new WebDataEntryAdvancedSettingsWindow(this.connection.DataEntry.CustomAutoFillHtmlItems) { WebBrowser = this.connection.DataEntry.WebBrowserApplication, FormID = this.connection.DataEntry.WebFormIdHtmlElementName, Username = this.connection.DataEntry.WebUsernameHtmlElementName, Domain = this.connection.DataEntry.WebDomainHtmlElementName, Password = this.connection.DataEntry.WebPasswordHtmlElementName, OneTimePassword = this.connection.DataEntry.WebOTPHtmlElementName, Submit = this.connection.DataEntry.WebSubmitHtmlElementName };
            if (window.Run() == (int)ResponseType.Ok)
            {
                this.connection.DataEntry.WebBrowserApplication = window.WebBrowser;
                this.connection.DataEntry.WebFormIdHtmlElementName = window.FormID;
                this.connection.DataEntry.WebUsernameHtmlElementName = window.Username;
                this.connection.DataEntry.WebDomainHtmlElementName = window.Domain;
                this.connection.DataEntry.WebPasswordHtmlElementName = window.Password;
                this.connection.DataEntry.WebOTPHtmlElementName = window.OneTimePassword;
                this.connection.DataEntry.WebSubmitHtmlElementName = window.Submit;
                this.connection.DataEntry.CustomAutoFillHtmlItems = window.CustomControlItems;
            }
            window.Destroy();
        }
        #endregion
    }
}

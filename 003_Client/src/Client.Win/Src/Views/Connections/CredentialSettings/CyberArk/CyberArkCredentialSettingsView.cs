/*
 * Edits the CyberArk part of a connection's credentials and lets the user pick a vault account.
 * The constructor builds the page, fills localized enum combos with the stored choice selected,
 * and copies text fields and flags into the widgets. The accountID field holds the chosen
 * account's ID, which has no widget of its own. CommitChanges writes the widgets back to the
 * connection and stops when a needed combo has no selection. Save calls it, and so does
 * OnBrowseAccounts, so that login uses what is on screen. Browsing logs in, lists safes, shows a
 * selection dialog and stores the pick, and it logs off in a finally block whenever a session ID
 * was returned. The remaining handlers keep the visibility and sensitivity of dependent widgets in
 * step with the combos and checkboxes.
 */
using System;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Remotedesktopmanager;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(CyberArkCredentialResolverConnectionTypeDescriptor))]
    public class CyberArkCredentialSettingsView : Notebook, ISettingPage
    {
        /* UI BUILDER VARIABLES */

        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly Button butBrowsAccounts;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly ComboBox cbDomainSearchMethod;
        [Builder.Object] private readonly ComboBox cbDomainField;
        [Builder.Object] private readonly ComboBox cbVersion;
        [Builder.Object] private readonly ComboBox cbAuthenticationMode;
        [Builder.Object] private readonly Entry txtCustomDomainField;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtVirtualDirectory;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Label lblAuthenticationMode;
        [Builder.Object] private readonly Stack stackSettings;

        /* CLASS MEMBERS */

        private readonly Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection;
        /// <summary>
        /// Account ID of the chosen account. LoadSettings sets it from the connection,
        /// OnBrowseAccounts replaces it, and CommitChanges writes it back.
        /// </summary>
        private string accountID;

        /* CONSTRUCTORS */

        #region Constructors

        public CyberArkCredentialSettingsView(Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.CyberArkCredentialSettingsView")) { }

        private CyberArkCredentialSettingsView(Daldevel.RemoteDesktopManager.Business.Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.credentialsConnection = credentialsConnection;

            // Sets the same icon that TogglePasswordVisibility uses when it hides the password.
            this.imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;

            LoadSettings();
        }

        #endregion

        /* PUBLIC METHODS */

        #region Public Methods

        public bool Save()
        {
            // The flag is read as stored on the connection before this save, because CommitChanges
            // only afterwards copies the checkbox state into it. The safe name is cleared even
            // when CommitChanges then returns false.
            if (credentialsConnection.Credentials.CyberArkAlwaysPromptWithList)
            {
                credentialsConnection.Credentials.CyberArkSafeName = string.Empty;
            }

            return CommitChanges();
        }

        #endregion

        /* PRIVATE METHODS */

        #region Private Methods

        private bool CommitChanges()
        {
            TreeIter iter;

            // The combos are read in this order, and the first one with no active row ends the
            // commit with false. Properties already assigned before that point stay written.
            // Column 1 of each model is read and cast to the enum.
            if (!this.cbDomainSearchMethod.GetActiveIter(out iter)) { return false; }
            credentialsConnection.Credentials.CyberArkDomainSearchMethod = (CyberArkDomainSearchMethod)this.cbDomainSearchMethod.Model.GetValue(iter, 1);

            if (!this.cbDomainField.GetActiveIter(out iter)) { return false; }
            credentialsConnection.Credentials.CyberArkDomainField = (CyberArkDomainField)this.cbDomainField.Model.GetValue(iter, 1);

            if (!this.cbVersion.GetActiveIter(out iter)) { return false; }
            credentialsConnection.Credentials.CyberArkApiVersion = (CyberArkApiVersion)this.cbVersion.Model.GetValue(iter, 1);

            if (!this.cbAuthenticationMode.GetActiveIter(out iter) && credentialsConnection.Credentials.CyberArkApiVersion != CyberArkApiVersion.V9) { return false; }
            credentialsConnection.Credentials.CyberArkAuthenticationMode = (CyberArkAuthenticationMode)this.cbAuthenticationMode.Model.GetValue(iter, 1);

            // These plain values are written only after the combo checks above. accountID comes
            // from the field, not from a widget.
            credentialsConnection.Credentials.CyberArkUrl = this.txtWebServiceURL.Text;
            credentialsConnection.Credentials.CyberArkVirtualDirectoryName = this.txtVirtualDirectory.Text;
            credentialsConnection.Credentials.CyberArkUseMyAccountSettings = this.chkUseMyAccount.Active;
            credentialsConnection.Credentials.CyberArkUsername = this.txtUsername.Text;
            credentialsConnection.Credentials.CyberArkPassword = this.txtPassword.Text;
            credentialsConnection.Credentials.CyberArkAccountID = this.accountID;
            credentialsConnection.Credentials.CyberArkKeywords = this.txtAccount.Text;
            credentialsConnection.Credentials.CyberArkAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;

            return true;
        }

        private void LoadSettings()
        {
            // Each combo is filled with its enum's localized values. The predicate marks the value
            // equal to the stored one, so the saved choice appears selected.
            this.cbDomainSearchMethod.PopulateLocalized<CyberArkDomainSearchMethod>(value => value == credentialsConnection.Credentials.CyberArkDomainSearchMethod);
            this.cbDomainField.PopulateLocalized<CyberArkDomainField>(value => value == credentialsConnection.Credentials.CyberArkDomainField);
            this.cbVersion.PopulateLocalized<CyberArkApiVersion>(value => value == credentialsConnection.Credentials.CyberArkApiVersion);
            this.cbAuthenticationMode.PopulateLocalized<CyberArkAuthenticationMode>(value => value == credentialsConnection.Credentials.CyberArkAuthenticationMode);

            this.txtWebServiceURL.Text = credentialsConnection.Credentials.CyberArkUrl;
            this.txtVirtualDirectory.Text = credentialsConnection.Credentials.CyberArkVirtualDirectoryName;
            this.chkUseMyAccount.Active = credentialsConnection.Credentials.CyberArkUseMyAccountSettings;
            this.txtUsername.Text = credentialsConnection.Credentials.CyberArkUsername;
            this.txtPassword.Text = credentialsConnection.Credentials.CyberArkPassword;
            this.txtAccount.Text = credentialsConnection.Credentials.CyberArkKeywords;
            // The account ID is kept in a field because the page has no widget for it.
            this.accountID = credentialsConnection.Credentials.CyberArkAccountID;
            this.chkAlwaysPromptWithList.Active = credentialsConnection.Credentials.CyberArkAlwaysPromptWithList;
        }

        #region Events

        private void OnBrowseAccounts(object sender, EventArgs args)
        {
            // Committing first lets the login below read URL, credentials, version and mode as
            // they are shown on screen. It also means those values are already on the connection
            // even if the browse is cancelled later.
            if (!CommitChanges()) { return; }

            string username;
            string password;
            string virtualDirectoryName;
            CyberArkApiVersion apiVersion;
            CyberArkAuthenticationMode authenticationMode;
            string sessionID = null;

            // With use-my-account set, username and password come from the user-level settings. If
            // the user-level username is empty, the settings dialog opens first, and any response
            // other than OK ends the browse.
            if (credentialsConnection.Credentials.CyberArkUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.CyberArkUsername))
                {
                    using (CyberArkMyAccountSettingsWindow userSettings = new CyberArkMyAccountSettingsWindow())
                    {
                        if (userSettings.Run() != (int)ResponseType.Ok)
                        {
                            // Destroy is called on both paths, before the using block disposes the
                            // window.
                            userSettings.Destroy();
                            return;
                        }

                        userSettings.Destroy();
                    }
                }

                username = DataSourceManager.UserSettings.CyberArkUsername;
                password = DataSourceManager.UserSettings.CyberArkPassword;
            }
            else
            {
                username = this.credentialsConnection.Credentials.CyberArkUsername;
                password = this.credentialsConnection.Credentials.CyberArkPassword;
            }

            // A null or empty virtual directory falls back to "PasswordVault". For example, a
            // blank field logs in with "PasswordVault", while "Vault2" is used as typed. The
            // fallback is not written back to the connection.
            virtualDirectoryName = !string.IsNullOrEmpty(this.credentialsConnection.Credentials.CyberArkVirtualDirectoryName) ? this.credentialsConnection.Credentials.CyberArkVirtualDirectoryName : "PasswordVault";
            apiVersion = this.credentialsConnection.Credentials.CyberArkApiVersion;
            // Only V9 passes the stored authentication mode; every other version logs in with
            // CyberArk mode. This matches OnVersionChanged, which shows the mode combo only for
            // V9.
            authenticationMode = apiVersion == CyberArkApiVersion.V9 ? this.credentialsConnection.Credentials.CyberArkAuthenticationMode : CyberArkAuthenticationMode.CyberArk;

            try
            {
                sessionID = CyberArkManager.Login(this.credentialsConnection.Credentials.CyberArkUrl, virtualDirectoryName, apiVersion, authenticationMode, username, password);

                // A null or empty session ID is treated as a failed login. Only a non-null ID
                // leads to Logoff in the finally block.
                if (string.IsNullOrEmpty(sessionID))
                {
                    UIManager.ShowErrorMessage(MsgResources.CyberArkUnableToConnectToServer);
                    return;
                }

                CyberArkSafe[] safes = CyberArkManager.GetSafes(this.credentialsConnection.Credentials.CyberArkUrl, virtualDirectoryName, sessionID);

                // A null or empty safe list ends the browse with a message, and no selection
                // dialog is shown.
                if (safes == null || safes.Length < 1)
                {
                    UIManager.ShowErrorMessage(MsgResources.CyberArkNoSafeCouldBeFound);
                    return;
                }

                using (SelectCyberArkAccountWindow selectCyberArkAccountForm = new SelectCyberArkAccountWindow(safes, this.credentialsConnection.Credentials.CyberArkUrl, virtualDirectoryName, sessionID, this.credentialsConnection.Credentials.CyberArkAccountID))
                {
                    if (selectCyberArkAccountForm.Run() != (int)ResponseType.Ok)
                    {
                        selectCyberArkAccountForm.Destroy();
                        return;
                    }

                    // The selection is read before Destroy and then checked for null, so pressing
                    // OK with nothing chosen leaves everything unchanged.
                    CyberArkAccountV10 account = selectCyberArkAccountForm.SelectedAccount;
                    selectCyberArkAccountForm.Destroy();

                    if (account == null) { return; }

                    // The pick goes both to the connection and to the entry and field, so the next
                    // CommitChanges writes the same name and ID again.
                    credentialsConnection.Credentials.CyberArkKeywords = account.Name;
                    credentialsConnection.Credentials.CyberArkAccountID = account.ID;
                    this.txtAccount.Text = account.Name;
                    this.accountID = account.ID;
                }
            }
            finally
            {
                // Logoff uses the same URL, directory and version as the login. It runs after an
                // error message, after a cancelled dialog and after an exception.
                if (sessionID != null) { CyberArkManager.Logoff(this.credentialsConnection.Credentials.CyberArkUrl, virtualDirectoryName, apiVersion, sessionID); }
            }
        }

        private void OnVersionChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbVersion.GetActiveIter(out iter)) { return; }

            // The label and the combo share one visibility, which is true only when V9 is
            // selected.
            this.lblAuthenticationMode.Visible = this.cbAuthenticationMode.Visible = (CyberArkApiVersion)this.cbVersion.Model.GetValue(iter, 1) == CyberArkApiVersion.V9;
        }

        private void OnAlwaysPromptListChanged(object sender, EventArgs args)
        {
            // Browsing is disabled while prompt-with-list is on, because Save then clears the
            // stored safe name.
            this.butBrowsAccounts.Sensitive = !this.chkAlwaysPromptWithList.Active;
        }

        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator();
            // A null result from the generator keeps the current password, while any string,
            // including an empty one, replaces it.
            this.txtPassword.Text = password ?? this.txtPassword.Text;
        }

        private void OnUseMyCredentials(object sender, EventArgs args)
        {
            // The user-level account replaces these two entries, so they are only editable while
            // the checkbox is off.
            this.txtUsername.Sensitive = this.txtPassword.Sensitive = !this.chkUseMyAccount.Active;
        }

        private void OnDomainFieldChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbDomainField.GetActiveIter(out iter)) { return; }

            // The custom attribute entry shows only when the domain field is CustomAttribute.
            this.txtCustomDomainField.Visible = (CyberArkDomainField)((ListStore)this.cbDomainField.Model).GetValue(iter, 1) == CyberArkDomainField.CustomAttribute;
        }

        private void OnDomainSearchMethodChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbDomainSearchMethod.GetActiveIter(out iter)) { return; }

            CyberArkDomainSearchMethod domainSearchMethod = (CyberArkDomainSearchMethod)((ListStore)this.cbDomainSearchMethod.Model).GetValue(iter, 1);
            // The domain field combo is editable only for the CustomAttribute search method. The
            // custom entry needs both values: search CustomAttribute with field CustomAttribute
            // shows it, and every other pair hides it.
            this.cbDomainField.Sensitive = domainSearchMethod == CyberArkDomainSearchMethod.CustomAttribute;

            if (!this.cbDomainField.GetActiveIter(out iter)) { return; }
            CyberArkDomainField domainField = (CyberArkDomainField)((ListStore)this.cbDomainField.Model).GetValue(iter, 1);

            this.txtCustomDomainField.Visible = domainSearchMethod == CyberArkDomainSearchMethod.CustomAttribute && domainField == CyberArkDomainField.CustomAttribute;
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Visibility true means the text is readable. Hiding it sets the view icon, and
            // showing it sets the lock icon.
            if (this.txtPassword.Visibility)
            {
                this.imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
                this.txtPassword.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonLockSmall;
                this.txtPassword.Visibility = true;
            }
        }

        #endregion

        #endregion
    }
}

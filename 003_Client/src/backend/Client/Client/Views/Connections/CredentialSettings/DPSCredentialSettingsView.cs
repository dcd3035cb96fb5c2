/*
 * Edits the settings that let a connection take its credentials from a password server: the server
 * URL, a username and password or the user's own account settings, Azure AD sign-in, and the
 * repository and credential entry to use. The constructor loads the builder layout and fills the
 * widgets from the connection's Credentials. The browse handlers first copy the widgets back
 * through CommitChanges and build an RDMSConnectionDataSource from the stored values with
 * SetupDataSource. They then let the user pick a repository, and after that an entry, writing the
 * chosen IDs and names straight into Credentials. Save checks that those picks exist before
 * committing the rest, and the checkbox handlers switch which widgets can be edited.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Windows.Select;
using Client.Views.Controls;
using Client.Helpers;
using Gtk;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Client.Windows;
using Client.Windows.Smart;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Registered as the editor for the DPS credential resolver type; Save is the ISettingPage
    /// method that accepts or rejects the page.
    /// </summary>
    [EditorForTypeDescriptor(typeof(DPSCredentialResolverConnectionTypeDescriptor))]
    public class DPSCredentialSettingsView : Notebook, Interfaces.ISettingPage
    {
        /// <summary>
        /// These fields are filled by builder.Autoconnect from the layout widgets with matching
        /// names, so they are null until the constructor has called it.
        /// </summary>
        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly Button butBrowseCredentials;
        [Builder.Object] private readonly CheckButton  chkAlwaysAskPassword;
        [Builder.Object] private readonly CheckButton  chkAlwaysPromptWithList;
        [Builder.Object] private readonly CheckButton  chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkUseOffice365Auth;
        /// <summary>
        /// txtCredentials and txtVault only display names. The credential and repository IDs behind
        /// them live in Credentials and change only in OnBrowseCredentials and OnBrowseVault.
        /// </summary>
        [Builder.Object] private readonly Entry txtCredentials;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        /// <summary>
        /// SetPasswordStrength writes a label and one CSS class here.
        /// </summary>
        [Builder.Object] private readonly Entry txtPasswordStrength;
        [Builder.Object] private readonly Entry txtServer;
        [Builder.Object] private readonly Entry txtVault;
        [Builder.Object] private readonly Image imgShowPassword;

        /// <summary>
        /// Edited in place: CommitChanges and both browse handlers write directly to its
        /// Credentials, even when Save later rejects the page.
        /// </summary>
        private readonly Connection credentialsConnection;

        /// <summary>
        /// Loads the layout resource by name and hands the builder to the private constructor.
        /// </summary>
        public DPSCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.DPSCredentialSettingsView")) { }

        /// <summary>
        /// The "MainWidget" object from the layout becomes this Notebook's native handle.
        /// </summary>
        private DPSCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Must run before any field is touched, since it binds the [Builder.Object] fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.credentialsConnection = credentialsConnection;

            // Starts with the same icon that TogglePasswordVisibility sets for the hidden-password
            // state.
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;

            LoadSettings(credentialsConnection);
        }

        /// <summary>
        /// Returns false after showing an error if a check fails; otherwise commits the widgets and
        /// returns true.
        /// </summary>
        public bool Save()
        {
            // The check reads the stored Credentials, not txtVault, because only OnBrowseVault
            // sets the repository ID and name.
            if (string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryName) || string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryID))
            {
                UIService.ShowErrorMessage(MsgResources.TheRepositoryIsRequired);
                return false;
            }

            // With the list prompt on, the entry is chosen each time, so no stored credential ID
            // is needed.
            if (!this.chkAlwaysPromptWithList.Active)
            {
                if (string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSCredentialId))
                {
                    UIService.ShowErrorMessage(MsgResources.CredentialIsRequired);
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            // Blanking the box makes CommitChanges store an empty DPSPassword, so no password is
            // kept when it is asked for every time.
            if (chkAlwaysAskPassword.Active)
            {
                this.txtPassword.Text = string.Empty;
            }

            return CommitChanges();
        }

        /// <summary>
        /// Copies the server, login and checkbox values into Credentials and always returns true.
        /// It leaves the repository and credential IDs untouched, since the browse handlers own
        /// those.
        /// </summary>
        bool CommitChanges()
        {
            this.credentialsConnection.Credentials.DPSServer = this.txtServer.Text;

            this.credentialsConnection.Credentials.DPSUsername = this.txtUsername.Text;
            this.credentialsConnection.Credentials.DPSPassword = this.txtPassword.Text;
            this.credentialsConnection.Credentials.DPSUseMyAccountSettings = this.chkUseMyAccount.Active;
            this.credentialsConnection.Credentials.DPSAlwaysAskPassword = this.chkAlwaysAskPassword.Active;
            this.credentialsConnection.Credentials.DPSUseAzureADAuthentication = this.chkUseOffice365Auth.Active;
            this.credentialsConnection.Credentials.DPSAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;

            return true;
        }

        /// <summary>
        /// Only the display fields are loaded. The repository and credential IDs stay in
        /// Credentials and are read from there when needed.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            this.txtServer.Text = connection.Credentials.DPSServer; 
            this.txtUsername.Text = connection.Credentials.DPSUsername;
            this.txtPassword.Text = connection.Credentials.DPSPassword;
            this.txtVault.Text = connection.Credentials.DPSRepositoryName;
            this.txtCredentials.Text = connection.Credentials.DPSCredentialName;

            this.chkUseMyAccount.Active = connection.Credentials.DPSUseMyAccountSettings;
            this.chkAlwaysAskPassword.Active = connection.Credentials.DPSAlwaysAskPassword;
            this.chkUseOffice365Auth.Active = connection.Credentials.DPSUseAzureADAuthentication;
            this.chkAlwaysPromptWithList.Active = connection.Credentials.DPSAlwaysPromptWithList;
        }

        /// <summary>
        /// Lets the user pick a credential entry inside the chosen repository, so it needs a
        /// repository and a server URL first.
        /// </summary>
        private void OnBrowseCredentials(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryName) || string.IsNullOrEmpty(this.credentialsConnection.Credentials.DPSRepositoryID))
            {
                UIService.ShowErrorMessage(MsgResources.TheRepositoryIsRequired);
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return;
            }

            // The widgets are committed first so that SetupDataSource builds the data source from
            // the values now on screen.
            if (!CommitChanges())
            {
                return;
            }

            var dataSource = SetupDataSource();
            if (dataSource == null)
                return;

            try
            {
                Guid repoId;

                // If the stored repository ID is not a valid GUID, the picker is skipped without
                // any message.
                if (Guid.TryParse(this.credentialsConnection.Credentials.DPSRepositoryID, out repoId))
                {
                    // The window gets the data source, the repository and the stored credential
                    // ID, and the using block disposes it after Run returns.
                    using (var window = new SelectDPSCredentialEntryWindow(dataSource, repoId, this.credentialsConnection.Credentials.DPSCredentialId))
                    {
                        if (window.Run() == (int)Gtk.ResponseType.Ok)
                        {
                            // The name and ID are stored only when the user confirms with OK.
                            this.credentialsConnection.Credentials.DPSCredentialName= window.SelectedEntry.Name;
                            txtCredentials.Text = window.SelectedEntry.Name;
                            this.credentialsConnection.Credentials.DPSCredentialId = window.SelectedEntry.Id.ToString();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A user cancel during the connection ends quietly. Any other failure is logged
                // and then shown with the exception message.
                if (ErrorManager.IsException<UserCancelConnectionException>(exception))
                {
                    return;
                }

                LogManager.LogDebug(exception, showPrompt: true);
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a repository. Only a server URL is required, since the repository is
        /// what is being chosen.
        /// </summary>
        private void OnBrowseVault(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(this.txtServer.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return;
            }

            if (!CommitChanges())
            {
                return;
            }

            // After committing, the stored server value is checked again before a data source is
            // built from it.
            if (string.IsNullOrWhiteSpace(this.credentialsConnection.Credentials.DPSServer))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return;
            }

            var dataSource = SetupDataSource();
            if (dataSource == null)
                return;

            try
            {
                // A null result means nothing was chosen, so the current repository is kept.
                var repository = dataSource.SelectRepository();

                if (repository == null)
                {
                    return;
                }

                // Storing both the ID and the name here is what satisfies the repository check in
                // Save and in OnBrowseCredentials.
                this.credentialsConnection.Credentials.DPSRepositoryID = repository.IDString;
                this.credentialsConnection.Credentials.DPSRepositoryName = repository.Name;
                txtVault.Text = repository.Name;
            }
            catch (Exception exception)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(exception))
                {
                    return;
                }

                LogManager.LogDebug(exception, showPrompt: true);
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + exception.Message);
            }
        }

        /// <summary>
        /// Runs only while the Azure box is checked. A throwaway data source is pointed at the
        /// typed URL, and a warning appears if its AuthenticationWithAzureAD is false.
        /// </summary>
        private void CheckForAzureSupport()
        {
            if (this.chkUseOffice365Auth.Active)
            {
                var source = new RDMSConnectionDataSource()
                {
                    Server = this.txtServer.Text
                };

                if (!source.AuthenticationWithAzureAD)
                {
                    UIService.ShowWarningMessage(MsgResources.UnableToConnectToTheServerOrAzureADAuthetnicationIsDisabledOnTheServerTheOptionMayNotWork);
                }
            }
        }

        /// <summary>
        /// Reads the text of whichever Entry raised the event and maps the estimate from the
        /// configured method to a label and a matching style class.
        /// </summary>
        void SetPasswordStrength(object sender, EventArgs args)
        {
            var value = ((Entry)sender).Text;

            // A value of -1 means no estimate: the text is empty, or the configured method is not
            // one of the switch cases. In either case the label is cleared.
            int estimatedValue = -1;

            if (!string.IsNullOrEmpty(value))
            {
                switch (DataSourceManager.DataSourceSettings.PasswordStrengthMethod)
                {
                    case PasswordStrengthCalculator.googlePasswordStrength:
                        estimatedValue = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(value);
                        break;

                    case PasswordStrengthCalculator.dpsPasswordStrength:
                    case PasswordStrengthCalculator.zxcvbn:
                        estimatedValue = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(value);
                        break;
                }
            }

            // Clearing the classes first ensures the widget carries only the class added below.
            txtPasswordStrength.StyleContext.ClearClasses();

            if (estimatedValue == -1)
            {
                txtPasswordStrength.Text = string.Empty;
                return;
            }

            // Codes 2 and 1 are tested before the ranges, so they mean forbidden and popular
            // rather than very weak. As examples, 0 or 5 give Very weak, 25 gives Weak, 45 Good,
            // 70 Strong, 99 Very strong and 100 Perfect.
            if (estimatedValue == 2)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Forbidden", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordForbidden");
            }
            else if (estimatedValue == 1)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPopular");
            }
            else if (estimatedValue <= 10)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryWeak");
            }
            else if (estimatedValue <= 30)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordWeak");
            }
            else if (estimatedValue <= 50)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordGood");
            }
            else if (estimatedValue <= 70)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordStrong");
            }
            else if (estimatedValue < 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryStrong");
            }
            else if (estimatedValue == 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPerfect");
            }
        }

        /// <summary>
        /// Builds a data source from the committed Credentials, resolving the username and
        /// password. It returns null after an error message or a declined dialog, and every caller
        /// then stops.
        /// </summary>
        private RDMSConnectionDataSource SetupDataSource()
        {
            // Azure and Windows sign-in each require both the stored flag and the checkbox to be
            // on. Offline display is turned off.
            var dataSource = new RDMSConnectionDataSource()
            {
                Server = credentialsConnection.Credentials.DPSServer,
                UseAzureADAuthentication = (this.credentialsConnection.Credentials.DPSUseAzureADAuthentication && this.chkUseOffice365Auth.Active),
                UseWindowsAuthentication = (this.credentialsConnection.Credentials.DPSUseWindowsAuthentication && this.chkUseMyAccount.Active),
                CanShowOffline = false,
            };

            string username = string.Empty;
            string password = string.Empty;
            
            // With the user's own account selected, the login comes from the user settings. If
            // either part is empty, the account settings dialog is shown first.
            if (this.credentialsConnection.Credentials.DPSUseMyAccountSettings)
            {
                if (String.IsNullOrEmpty(DataSourceManager.UserSettings.DPSUsername) || String.IsNullOrEmpty(DataSourceManager.UserSettings.DPSPassword))
                {
                    // If the dialog is declined, the browse is aborted. Otherwise the values are
                    // read again and may still be empty.
                    if (!UIService.ShowDPSMyAccountSettings())
                    {
                        return null;
                    }
                }

                username = DataSourceManager.UserSettings.DPSUsername;
                password = DataSourceManager.UserSettings.DPSPassword;
            }
            else
            {
                username = this.credentialsConnection.Credentials.DPSUsername;
                // With "always ask" on, the user is prompted for the password now instead of using
                // the stored one.
                if (this.credentialsConnection.Credentials.DPSAlwaysAskPassword)
                {
                    password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_DPS);
                }
                else
                {
                    password = this.credentialsConnection.Credentials.DPSPassword;
                }
            }

            // A username is required unless the user's own account or Azure sign-in is used. For
            // example, an empty username with both boxes off stops here.
            if (string.IsNullOrEmpty(username) && !this.chkUseMyAccount.Active && !this.credentialsConnection.Credentials.DPSUseAzureADAuthentication)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return null;
            }

            // A password is required unless it is asked for each time, the user's own account is
            // used, or Azure sign-in is on.
            if (string.IsNullOrEmpty(password) && !this.credentialsConnection.Credentials.DPSAlwaysAskPassword && !this.chkUseMyAccount.Active && !this.credentialsConnection.Credentials.DPSUseAzureADAuthentication)
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return null;
            }

            dataSource.UserName = username;
            dataSource.Password = password;

            return dataSource;
        }

        /// <summary>
        /// While the password is asked for each time, the password box and its visibility button
        /// are greyed out.
        /// </summary>
        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            if (chkAlwaysAskPassword.Active)
            {
                butHidePassword.Sensitive = this.txtPassword.Sensitive = false;
            }
            else
            {
                butHidePassword.Sensitive = this.txtPassword.Sensitive = true;
            }
        }

        /// <summary>
        /// With the list prompt on, a fixed entry cannot be chosen, so the entry box and browse
        /// button are disabled.
        /// </summary>
        private void OnAlwaysPromptList(object sender, EventArgs args)
        {
            if (this.chkAlwaysPromptWithList.Active)
            {
                butBrowseCredentials.Sensitive = txtCredentials.Sensitive = false;
            }
            else
            {
                butBrowseCredentials.Sensitive = txtCredentials.Sensitive = true;
            }
        }

        /// <summary>
        /// The user's own account replaces every per-connection login option, so all of those
        /// widgets follow this box.
        /// </summary>
        private void OnUseMyCredentials(object sender, EventArgs args)
        {
            if (this.chkUseMyAccount.Active)
            {
                txtUsername.Sensitive = chkAlwaysAskPassword.Sensitive = butHidePassword.Sensitive = txtPassword.Sensitive = butBrowseCredentials.Sensitive = txtCredentials.Sensitive = chkAlwaysPromptWithList.Sensitive = chkUseOffice365Auth.Sensitive = false;
            }
            else
            {
                txtUsername.Sensitive = chkAlwaysAskPassword.Sensitive = butHidePassword.Sensitive = txtPassword.Sensitive = butBrowseCredentials.Sensitive = txtCredentials.Sensitive = chkAlwaysPromptWithList.Sensitive = chkUseOffice365Auth.Sensitive = true;
            }
        }

        /// <summary>
        /// Azure sign-in needs no stored password or account choice, so those widgets are disabled
        /// before the server is checked for Azure support.
        /// </summary>
        private void OnUseOffice365Auth(object sender, EventArgs args)
        {
            if (this.chkUseOffice365Auth.Active)
            {
                this.chkAlwaysAskPassword.Sensitive = this.chkUseMyAccount.Sensitive = this.butHidePassword.Sensitive = this.txtPassword.Sensitive = false;
            }
            else
            {
                this.chkAlwaysAskPassword.Sensitive = this.chkUseMyAccount.Sensitive = this.butHidePassword.Sensitive = this.txtPassword.Sensitive = true;
            }

            CheckForAzureSupport();
        }

        /// <summary>
        /// Flips whether the password is shown and swaps the icon to match, so each click
        /// alternates the two states.
        /// </summary>
        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtPassword.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtPassword.Visibility = true;
            }
        }

    }
}

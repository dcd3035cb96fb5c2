/*
 * Edits the PMPro credential settings of one Connection inside a Gtk grid built from a UI
 * definition. The constructor loads the stored values into the widgets and fills the user name
 * combo with tokens from PMProManager. Save validates the form and writes it back to
 * connection.Credentials. The account and resource IDs and the auth token are kept in private
 * fields rather than widgets, and they are reset when the selected token changes. Browse and
 * Refresh first resolve this workstation's auth token for the selected entry. They then pass a
 * fresh CredentialsConnection snapshot of the form to the lookup services.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Action = System.Action;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof (PMProCredentialResolverConnectionTypeDescriptor))]
    public class PMProCredentialSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Index of the model column that holds the PMProToken object; column 0 holds the user name
        /// shown in the combo, as LoadCbUsername appends them.
        /// </summary>
        private const int COLUMN_USERNAME_VALUE = 1;

        [Builder.Object] private readonly Button butBrowseResource;

        [Builder.Object] private readonly Button butRefresh;

        [Builder.Object] private readonly CheckButton chkPromptList;

        [Builder.Object] private readonly CheckButton chkAlwaysPromptMyAccountSettingsList;

        [Builder.Object] private readonly ComboBox cbUsername;

        [Builder.Object] private readonly Entry txtServiceURL;

        [Builder.Object] private readonly Entry txtResource;

        [Builder.Object] private readonly Entry txtAccount;

        [Builder.Object] private readonly Entry txtDomainOverride;

        [Builder.Object] private readonly SizeGroup sgAlwaysPromptList;

        [Builder.Object] private readonly SizeGroup sgAlwaysPromptMyAccount;

        [Builder.Object] private readonly SpinButton sbPort;

        private readonly Connection connection;

        /// <summary>
        /// IDs of the chosen account and resource. OnBrowse sets them, OnRefresh clears one when
        /// its name comes back empty, and a token change or a save with prompting on clears both.
        /// </summary>
        private string PMProAccountID;
        private string PMProResourceID;
        /// <summary>
        /// Token resolved for this workstation by ResolveLocalAuthToken. It starts as the stored
        /// value and is what both Save and the Credentials snapshot carry.
        /// </summary>
        private string PMProAuthToken;

        private PMProToken[] AvailiablePmProTokens;

        public PMProCredentialSettingsView(Connection connection)
                : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.PMProCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Wraps the builder's MainWidget handle, connects the named widgets and handlers, and
        /// translates labels. The connection is assigned before LoadSettings, which reads it.
        /// </summary>
        private PMProCredentialSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
        }

        /// <summary>
        /// Builds a new CredentialsConnection from the current widgets and private fields on every
        /// access, so each caller gets its own snapshot and nothing is written to the connection.
        /// </summary>
        private CredentialsConnection Credentials
        {
            get
            {
                return new CredentialsConnection
                {
                        PMProPort = sbPort.ValueAsInt,
                        PMProAccountName = txtAccount.Text,
                        PMProAuthToken = PMProAuthToken,
                        PMProDomainOverride = txtDomainOverride.Text,
                        PMProResourceName = txtResource.Text,
                        PMProWebUrl = txtServiceURL.Text,
                        PMProAccountID = PMProAccountID,
                        PMProResourceID = PMProResourceID,
                        PMProUseMyAccountSettings = chkAlwaysPromptMyAccountSettingsList.Active,
                        PromptForCredential = chkPromptList.Active
                };
            }
        }

        private string CurrentToken
        {
            get
            {
                TreeIter selected;
                if (!cbUsername.GetActiveIter(out selected))
                {
                    return null;
                }

                // The row carries the PMProToken object in column 1; a missing or differently
                // typed value yields null instead of throwing.
                return (cbUsername.Model.GetValue(selected, COLUMN_USERNAME_VALUE) as PMProToken)?.Token;
            }
        }

        /// <summary>
        /// Returns false without touching the connection when validation fails; otherwise it copies
        /// every value into connection.Credentials and returns true.
        /// </summary>
        public bool Save()
        {
            if (!this.CanSaveFromControls(false))
            {
                return false;
            }

            // When credentials are prompted for at connect time, no fixed resource or account is
            // stored, so the names and IDs are blanked before being copied below.
            if (chkPromptList.Active)
            {
                txtResource.Text = string.Empty;
                txtAccount.Text = string.Empty;

                PMProResourceID = string.Empty;
                PMProAccountID = string.Empty;
            }

            this.connection.Credentials.PMProPort = sbPort.ValueAsInt;
            this.connection.Credentials.PMProAccountName = txtAccount.Text;
            this.connection.Credentials.PMProAuthToken = PMProAuthToken;
            this.connection.Credentials.PMProDomainOverride = txtDomainOverride.Text;
            this.connection.Credentials.PMProResourceName = txtResource.Text;
            this.connection.Credentials.PMProWebUrl = txtServiceURL.Text;
            this.connection.Credentials.PMProAccountID = PMProAccountID;
            this.connection.Credentials.PMProResourceID = PMProResourceID;
            this.connection.Credentials.PMProUseMyAccountSettings = chkAlwaysPromptMyAccountSettingsList.Active;
            this.connection.Credentials.PromptForCredential = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtServiceURL.Text = connection.Credentials.PMProWebUrl;
            sbPort.Value = connection.Credentials.PMProPort;
            PMProAuthToken = connection.Credentials.PMProAuthToken;
            chkAlwaysPromptMyAccountSettingsList.Active = this.connection.Credentials.PMProUseMyAccountSettings;
            chkPromptList.Active = this.connection.Credentials.PromptForCredential;
            // The combo is filled before the account and resource values are loaded, so clearing
            // done by OnSelectedTokenChanged on a selection change cannot wipe the stored values
            // loaded afterwards.
            LoadCbUsername(PMProAuthToken);

            txtAccount.Text = connection.Credentials.PMProAccountName;
            txtDomainOverride.Text = connection.Credentials.PMProDomainOverride;
            txtResource.Text = connection.Credentials.PMProResourceName;
            PMProAccountID = connection.Credentials.PMProAccountID;
            PMProResourceID = connection.Credentials.PMProResourceID;
        }

        /// <summary>
        /// Appends one row per token and selects the row whose token equals currentToken ignoring
        /// case; for example, a stored "abc" matches a row token "ABC". Any exception is shown as
        /// an error message and leaves the rows appended so far.
        /// </summary>
        private void LoadCbUsername(string currentToken)
        {
            try
            {
                bool currentTokenFound = false;

                ListStore store = (ListStore) cbUsername.Model;
                AvailiablePmProTokens = PMProManager.GetPMProTokenComboArray(currentToken);
                foreach (var token in AvailiablePmProTokens)
                {
                    TreeIter iter = store.AppendValues(token.UserName, token);
                    if (token.Token.ToUpper() == currentToken.ToUpper())
                    {
                        currentTokenFound = true;
                        cbUsername.SetActiveIter(iter);
                    }
                }

                // If no token matched, the first row is selected so the combo has an active entry
                // whenever the store has rows.
                if (store != null && !currentTokenFound && store.GetIterFirst(out var firstIter))
                {
                    cbUsername.SetActiveIter(firstIter);
                }
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Shows the first failing rule as an error and returns false. A user name is required
        /// unless chkAlwaysPromptMyAccountSettingsList is ticked. With partial true, the resource
        /// and account check is skipped; OnBrowse needs this because those values are what its
        /// dialog picks.
        /// </summary>
        private bool CanSaveFromControls(bool partial)
        {
            if (string.IsNullOrEmpty(txtServiceURL.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            if (!cbUsername.GetActiveIter(out TreeIter selected) && !chkAlwaysPromptMyAccountSettingsList.Active)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(CurrentToken) && !chkAlwaysPromptMyAccountSettingsList.Active)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (partial)
            {
                return true;
            }

            // When not prompting, both IDs must be present, either loaded from the connection or
            // set through OnBrowse; typed names alone do not pass.
            if (!chkPromptList.Active)
            {
                if (string.IsNullOrEmpty(PMProResourceID) || string.IsNullOrEmpty(PMProAccountID))
                {
                    UIService.ShowErrorMessage(MsgResources.CredentialIsRequired);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks PMProManager for this workstation's token matching the selected one. On null it
        /// shows an error, keeps the previous PMProAuthToken and returns false, so callers stop
        /// before contacting the service.
        /// </summary>
        private bool ResolveLocalAuthToken()
        {
            string token = PMProManager.ResolveLocalToken(CurrentToken);
            if (token == null)
            {
                UIService.ShowErrorMessage(MsgResources.TheAccesTokenIsMissingForThisWorkstation);
                return false;
            }

            this.PMProAuthToken = token;

            return true;
        }

        private void OnAlwaysPromptListToggle(object sender, EventArgs args)
        {
            // The grouped widgets are enabled only while prompting is off, since Save blanks their
            // values when it is on.
            sgAlwaysPromptList.Widgets.ForEach(widget => { widget.Sensitive = !chkPromptList.Active; });
        }

        private void OnAlwaysPromptMyAccountToggle(object sender, EventArgs args)
        {
            sgAlwaysPromptMyAccount.Widgets.ForEach(widget => { widget.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active; });
        }

        /// <summary>
        /// Validation runs first, then token resolution, so the dialog below only opens with a
        /// server URL, a user name and a resolved token.
        /// </summary>
        private void OnBrowse(object sender, EventArgs args)
        {
            if (!this.CanSaveFromControls(true))
            {
                return;
            }

            if (!ResolveLocalAuthToken())
            {
                return;
            }

            // Credentials is read after ResolveLocalAuthToken so the dialog receives the freshly
            // resolved token; a canceled dialog leaves every field as it was.
            var result = UIService.ShowSelectPMProEntry(Credentials);
            if (!result.Canceled)
            {
                txtResource.Text = result.ResourceName;
                PMProResourceID = result.ResourceID;
                txtAccount.Text = result.AccountName;
                PMProAccountID = result.AccountID;
            }
        }

        private void OnOpenWebsite(object sender, EventArgs args)
        {
            try
            {
                if (!ValidationHelper.IsValidWebUrl(txtServiceURL.Text))
                {
                    UIService.ShowErrorMessage(MsgResources.ThisUrlIsInvalid);
                    return;
                }
                // The port from sbPort is merged into the URL's host before the browser opens; any
                // failure is logged but not shown.
                WebBrowserService.OpenBrowser(txtServiceURL.Text.AddPortToHost(sbPort.ValueAsInt));
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            if (!CanSaveFromControls(false))
            {
                return;
            }

            if (!ResolveLocalAuthToken())
            {
                return;
            }

            // Each call builds its own Credentials snapshot with the resolved token. An empty
            // result clears the matching ID below, so Save then fails its ID check until a new
            // browse.
            txtResource.Text = PMProManager.GetResourceName(Credentials);
            txtAccount.Text = PMProManager.GetAccountName(Credentials);

            if (string.IsNullOrEmpty(txtResource.Text))
            {
                PMProResourceID = string.Empty;
            }

            if (string.IsNullOrEmpty(txtAccount.Text))
            {
                PMProAccountID = string.Empty;
            }
        }

        /// <summary>
        /// The account and resource picked under the previous token no longer apply, so they are
        /// cleared before the new token is resolved.
        /// </summary>
        private void OnSelectedTokenChanged(object sender, EventArgs args)
        {
            if (!cbUsername.GetActiveIter(out _))
            {
                // With no row selected, the my-account group is disabled.
                sgAlwaysPromptMyAccount.Widgets.ForEach(widget => { widget.Sensitive = false; });
            }

            this.PMProAccountID = string.Empty;
            this.PMProResourceID = string.Empty;
            txtResource.Text = string.Empty;
            txtAccount.Text = string.Empty;

            ResolveLocalAuthToken();

            // The combo is locked while account settings are used; browsing, refreshing and the
            // resource entry need both check boxes off.
            cbUsername.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active;
            butRefresh.Sensitive = butBrowseResource.Sensitive = txtResource.Sensitive = !chkAlwaysPromptMyAccountSettingsList.Active && !chkPromptList.Active;
        }
    }
}

/*
 * Top-level settings editor for a web browser connection, shown as a notebook. The constructor
 * loads the URL, credentials, display, refresh and tab options from the connection, and inserts
 * three authentication sub-pages (settings, HTML control IDs, custom items) into
 * nbAuthModeDetails. Save checks the URL, writes this page's own fields, calls Save on each
 * sub-page, and finally validates the formatted URL. Handlers keep the sub-pages in step: the
 * authentication mode hides or shows the control-ID page, and URL edits are copied to that page
 * for its discovery.
 */
using System;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using Client.Controls;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor))]
    public class WebBrowserConnectionSettingsView : Notebook, ISettingPage
    {
        // ReSharper disable UnusedMember.Local
        private const int TABS_COLUMN_VALUE = 1;
        /// <summary>
        /// Model column that holds the enum value in cbAuthMode; cbTabsVisible uses the same index.
        /// </summary>
        private const int MODE_COLUMN_VALUE = 1;
        // ReSharper restore UnusedMember.Local

        #pragma warning disable CS0649

        [Builder.Object]
        private readonly ComboBox cbAuthMode;

        [Builder.Object]
        private readonly ComboBox cbTabsVisible;

        [Builder.Object]
        private readonly CheckButton chkAutoRefresh;

        [Builder.Object]
        private readonly CheckButton chkEnableDWL;

        [Builder.Object]
        private readonly CheckButton chkForceHttps;

        [Builder.Object]
        private readonly CheckButton chkRefreshAfterDelay;

        [Builder.Object]
        private readonly CheckButton chkShowFavicon;

        [Builder.Object]
        private readonly CheckButton chkShowToolbar;

        [Builder.Object]
        private readonly CheckButton chkShowUrl;

        [Builder.Object]
        private readonly Notebook nbAuthModeDetails;

        [Builder.Object]
        private readonly SpinButton sbAutoRefreshTime;

        [Builder.Object]
        private readonly SpinButton sbRefreshOnceDelay;

        [Builder.Object]
        private readonly Entry txtDomain;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly Entry txtUsername;

        [Builder.Object]
        private readonly Entry txtUrl;

        #pragma warning restore CS0649

        /// <summary>
        /// Sub-pages kept so the mode and URL handlers can reach them; Save reaches them through
        /// the notebook instead.
        /// </summary>
        private readonly WebBrowserAuthenticationControlIDView authControl;
        private readonly WebBrowserAuthenticationCustomView authCustom;
        private readonly WebBrowserAuthenticationSettingsView authSettings;

        private readonly Connection connection;

        public WebBrowserConnectionSettingsView(Connection connection)
            : this(connection, Helpers.BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WebBrowserConnectionSettingsView")) { }

        private WebBrowserConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect must run before the bound fields and handlers are used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Password Visibility
            PasswordVisibilityButton visibility = new PasswordVisibilityButton(builder.GetRawObject("butVisibility"), txtPassword);
            visibility.Connection = this.connection;
            
            new PasswordStrengthEntry(builder.GetRawObject("txtPasswordStrength"), txtPassword);

            // First Page
            txtUrl.Text = connection.WebBrowserUrl;
            txtUsername.Text = connection.Web.UserName;
            txtDomain.Text = connection.Web.Domain;
            txtPassword.Text = connection.Web.Password;
            chkEnableDWL.Active = connection.Web.EnableWebBrowserExtension;

            // Second Page
            string settingsLabel = LocalizationManager.Source.GetTranslationWithNull("tpSettings", LocalizationManager.UICulture);
            string idLabel = LocalizationManager.Source.GetTranslationWithNull("tpHtmlControlID", LocalizationManager.UICulture);
            string customLabel = LocalizationManager.Source.GetTranslationWithNull("tpCustom", LocalizationManager.UICulture);

            authSettings = new WebBrowserAuthenticationSettingsView(connection);
            authControl = new WebBrowserAuthenticationControlIDView(connection);
            authCustom = new WebBrowserAuthenticationCustomView(connection);

            // Insertion order fixes the tab order: settings, HTML control IDs, custom.
            nbAuthModeDetails.InsertPage(authSettings, new Label(settingsLabel), 0);
            nbAuthModeDetails.InsertPage(authControl, new Label(idLabel), 1);
            nbAuthModeDetails.InsertPage(authCustom, new Label(customLabel), 2);

            // Mode
            cbAuthMode.PopulateLocalized(value => value == connection.Web.AuthenticationMode,
                WebBrowserAuthenticationMode.NotSupported, WebBrowserAuthenticationMode.Default);

            chkShowFavicon.Active = this.connection.Web.ShowFavicon;
            chkShowUrl.Active = this.connection.Web.ShowUrl;
            chkForceHttps.Active = this.connection.Web.ForceHttps;
            chkShowToolbar.Active = this.connection.Web.ShowToolbar;
            // A stored time of 0 or less shows as 1 in the spin button. For example, a stored 0
            // with auto refresh off shows 1, disabled, and Save writes 0 back while the box stays
            // unchecked.
            int value = connection.Web.AutomaticRefreshTime;
            chkAutoRefresh.Active = connection.Web.AutomaticRefresh;
            sbAutoRefreshTime.Sensitive = connection.Web.AutomaticRefresh;
            sbAutoRefreshTime.Value = value > 0 ? value : 1;

            // A delayed refresh time above 0 is what turns this option on; there is no separate
            // flag.
            chkRefreshAfterDelay.Active = connection.Web.DelayedRefreshTime > 0;
            sbRefreshOnceDelay.Sensitive = connection.Web.DelayedRefreshTime > 0;
            sbRefreshOnceDelay.Value = connection.Web.DelayedRefreshTime;

            // Tabs
            cbTabsVisible.PopulateLocalized<WebTabPageMode>(value => value == connection.Web.TabPageMode);
        }

        /// <summary>
        /// Returns false before writing anything if the URL is empty. Later failures happen after
        /// this page's fields are already written to the connection, and those writes are not
        /// undone.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(txtUrl.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheWebBrowserUrlIsRequired);
                return false;
            }

            connection.WebBrowserUrl = txtUrl.Text;
            connection.Web.UserName = txtUsername.Text;
            connection.Web.Domain = txtDomain.Text;
            connection.Web.Password = txtPassword.Text;
            connection.Web.EnableWebBrowserExtension = chkEnableDWL.Active;

            connection.Web.ShowFavicon = chkShowFavicon.Active;
            connection.Web.ShowUrl = chkShowUrl.Active;
            connection.Web.ForceHttps = chkForceHttps.Active;
            connection.Web.ShowToolbar = chkShowToolbar.Active;
            connection.Web.AutomaticRefresh = chkAutoRefresh.Active;
            // An unchecked option stores 0 for its time.
            connection.Web.AutomaticRefreshTime = chkAutoRefresh.Active ? sbAutoRefreshTime.ValueAsInt : 0;
            connection.Web.DelayedRefreshTime = chkRefreshAfterDelay.Active ? sbRefreshOnceDelay.ValueAsInt : 0;

            // Tab mode changes only when a row is active; otherwise the stored value stays.
            if (cbTabsVisible.GetActiveIter(out var iter))
            {
                connection.Web.TabPageMode = (WebTabPageMode)cbTabsVisible.Model.GetValue(iter, TABS_COLUMN_VALUE);
            }

            // Each ISettingPage child of nbAuthModeDetails saves in tab order; the first one that
            // returns false stops the loop, and the pages after it are not saved.
            foreach (var item in nbAuthModeDetails)
            {
                if (item is ISettingPage page)
                {
                    if(!page.Save())
                        return false;
                }
            }

            // The URL is extracted, its variables formatted, and then validated; that result, with
            // its message, decides what Save returns.
            return ValidationHelper.IsValidWebUrlWithMessage(
                VariableManager.FormatAddhoc(WebBrowserManager.ExtractUrl(txtUrl.Text), true, connection));
        }

        /// <summary>
        /// Does nothing when no mode row is active; otherwise the settings page reacts to the mode,
        /// and the control-ID page is visible only in AutoFill mode.
        /// </summary>
        private void OnAuthenticationModeChanged(object sender, EventArgs args)
        {
            if (!cbAuthMode.GetActiveIter(out var iter))
                return;

            var mode = (WebBrowserAuthenticationMode)cbAuthMode.Model.GetValue(iter, MODE_COLUMN_VALUE);

            authSettings.OnAuthenticationModeChanged(mode);
            authControl.Visible = mode == WebBrowserAuthenticationMode.AutoFill;
        }

        private void OnAutomaticRefresh(object sender, EventArgs args)
        {
            sbAutoRefreshTime.Sensitive = chkAutoRefresh.Active;
        }

        /// <summary>
        /// Fetches a favicon for the typed URL, not the saved one, and signals a ConnectionImage
        /// change only when an image comes back.
        /// </summary>
        private void OnFavIcon(object sender, EventArgs args)
        {
            if (connection == null || string.IsNullOrEmpty(txtUrl.Text))
                return;

            var image = ImageManager.GetFavicon(txtUrl.Text, null, 10000);
            if(image != null)
                OptionChangeManager.SignalChanges(this, "ConnectionImage", image);
        }

        /// <summary>
        /// Edits the equivalent URLs in a modal window; on OK they are written straight into
        /// connection.Web, ahead of Save, and the window is destroyed either way.
        /// </summary>
        private void OnEquivalentURLs(object sender, EventArgs args)
        {
            var window = new EquivalentUrlsWindow(connection.Web.EquivalentUrlItems);
            if (window.Run() == (int) ResponseType.Ok)
            {
                connection.Web.EquivalentUrlItems = window.EquivalentUrlItems;
            }

            window.Destroy();
        }

        private void OnNavigate(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser(txtUrl.Text);
        }

        /// <summary>
        /// OTP settings are copied into the window and copied back to connection.Web only on OK,
        /// again without waiting for Save.
        /// </summary>
        private void OnOTP(object sender, EventArgs args)
        {
            var window = new OTPSettingsWindow(false)
            {
                OTPKey = connection.Web.OTPKey,
                OTPTimeStep = connection.Web.OTPTimeStep,
                OTPCodeSize = connection.Web.OTPCodeSize,
                OTPHashAlgorithm = connection.Web.OTPHashAlgorithm
            };

            if (window.Run() == (int)ResponseType.Ok)
            {
                connection.Web.OTPKey = window.OTPKey;
                connection.Web.OTPTimeStep = window.OTPTimeStep;
                connection.Web.OTPCodeSize = window.OTPCodeSize;
                connection.Web.OTPHashAlgorithm = window.OTPHashAlgorithm;
            }
            window.Destroy();
        }

        /// <summary>
        /// A null or empty generator result leaves the current password unchanged.
        /// </summary>
        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);

            txtPassword.Text = !string.IsNullOrEmpty(password) ? password : txtPassword.Text;
        }

        private void OnRefreshOnce(object sender, EventArgs args)
        {
            sbRefreshOnceDelay.Sensitive = chkRefreshAfterDelay.Active;
        }

        /// <summary>
        /// The window gets the connection itself, and its response code is not checked.
        /// </summary>
        private void OnSecurityQuestions(object sender, EventArgs args)
        {
            var window = new WebDataEntrySecurityQuestionsWindow(connection);

            window.Run();
            window.Destroy();
        }

        /// <summary>
        /// If this handler runs while the constructor sets txtUrl.Text, authControl is not yet
        /// assigned, hence the guard; later edits keep the control-ID page's Url current for
        /// discovery.
        /// </summary>
        private void OnUrlChanged(object sender, EventArgs args)
        {
            if (authControl == null)
                return;
            
            authControl.Url = txtUrl.Text;
        }
    }
}

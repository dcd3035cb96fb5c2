/*
 * Edits the web credential of a data-entry connection: site address, user name, domain, password
 * and two options. The constructor wraps builder widgets as a strength indicator and a
 * show-or-hide button for the password entry, then LoadSettings copies the DataEntry values into
 * the widgets. Save writes the form back only when the connection's type infos include a web page
 * type; otherwise it blanks the credential fields instead. The equivalent-URL and
 * advanced-settings dialogs write straight to DataEntry when confirmed with Ok, without waiting
 * for Save.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryCredentialConnectionTypeDescriptor))]
    public class CredentialDataEntrySettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtWebsite;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly CheckButton chkEnableBrowserExtensionLink;
        [Builder.Object] private readonly CheckButton chkAvailableAdmin;
        
        private readonly Connection connection;

        public CredentialDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.CredentialDataEntrySettingsView"))
        {
        }

        private CredentialDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            
            // Built on the builder's txtPasswordStrength widget and fed from txtPassword; like the
            // visibility button, it wraps existing widgets rather than adding new ones.
            var passwordStrengthIndicator = new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, txtPassword);
            var visibilityButton = new PasswordVisibilityButton(builder.GetObject("butPasswordVisibility").Handle, new[] {txtPassword})
                                   {
                                       Connection = this.connection
                                   };
            
            // Runs after Autoconnect has set every field that LoadSettings writes into.
            LoadSettings();
        }

        public bool Save()
        {
            // Searches the connection's type infos for a WebPage entry; the match is only tested
            // for presence.
            var dataEntryConnectionTypeInfo = connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.WebPage);
            if (dataEntryConnectionTypeInfo == null)
            {
                // Without a web page type the form is ignored. User name, domain, password and the
                // user name and password element names are cleared, and the browser extension flag
                // is turned on. Url, PasswordForAdministrator and the domain and submit element
                // names keep their old values.
                connection.DataEntry.UserName = string.Empty;
                connection.DataEntry.Domain = string.Empty;
                connection.DataEntry.Password = string.Empty;
                connection.DataEntry.EnableWebBrowserExtension = true;
                connection.DataEntry.PasswordHtmlElementName = string.Empty;
                connection.DataEntry.UsernameHtmlElementName = string.Empty;
                return true;
            }

            connection.DataEntry.Url = txtWebsite.Text;
            connection.DataEntry.UserName = txtUsername.Text;
            connection.DataEntry.Domain = txtDomain.Text;
            connection.DataEntry.Password = txtPassword.Text;
            connection.DataEntry.EnableWebBrowserExtension = chkEnableBrowserExtensionLink.Active;
            connection.DataEntry.PasswordForAdministrator = chkAvailableAdmin.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtWebsite.Text = connection.DataEntry.Url;
            txtUsername.Text = connection.DataEntry.UserName;
            txtDomain.Text = connection.DataEntry.Domain;
            txtPassword.Text = connection.DataEntry.Password;
            chkEnableBrowserExtensionLink.Active = connection.DataEntry.EnableWebBrowserExtension;
            chkAvailableAdmin.Active = connection.DataEntry.PasswordForAdministrator;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true, null);

            // An empty or null result from the generator keeps the current password.
            txtPassword.Text = !string.IsNullOrEmpty(password) ? password : txtPassword.Text;
        }
        
        private void OnVisitWebsite(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser(txtWebsite.Text);
        }

        private void OnEquivalentUrls(object sender, EventArgs args)
        {
            var window = new EquivalentUrlsWindow(connection.DataEntry.EquivalentUrlItems);

            // Only an Ok response replaces the stored list, and the window is destroyed in every
            // case.
            if (window.Run() == (int) ResponseType.Ok)
                connection.DataEntry.EquivalentUrlItems = window.EquivalentUrlItems;

            window.Destroy();
        }

        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // The window opens with the stored browser and HTML element names, and an Ok response
            // copies all five back together.
            var window = new WebDataEntryAdvancedSettingsWindow((WebCustomAutoFillHtmlItem[]) null)
                         {
                             WebBrowser = connection.DataEntry.BrowserApplication,
                             Username = connection.DataEntry.UsernameHtmlElementName,
                             Domain = connection.DataEntry.DomainHtmlElementName,
                             Password = connection.DataEntry.PasswordHtmlElementName,
                             Submit = connection.DataEntry.SubmitHtmlElementName
                         };

            if (window.Run() == (int) ResponseType.Ok)
            {
                connection.DataEntry.BrowserApplication = window.WebBrowser;
                connection.DataEntry.UsernameHtmlElementName = window.Username;
                connection.DataEntry.DomainHtmlElementName = window.Domain;
                connection.DataEntry.PasswordHtmlElementName = window.Password;
                connection.DataEntry.SubmitHtmlElementName = window.Submit;
            }

            window.Destroy();
        }
    }
}

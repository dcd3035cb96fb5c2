/*
 * Edits a connection's home page URL held in MetaInformation, which must not be null here because
 * LoadSettings and Save dereference it without a check. The text is saved as typed. The web search
 * handler expands variables against the connection before opening the result in a browser.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionHomePageSettingsView : Grid, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Entry txtHomePage;
#pragma warning restore CS0649

        private readonly Connection connection;

        public ConnectionHomePageSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionHomePageSettingsView"))
        {
        }

        private ConnectionHomePageSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            LoadSettings();
        }

        public bool Save()
        {
            connection.MetaInformation.ServerHomePageUrl = txtHomePage.Text;
            return true;
        }

        private void LoadSettings()
        {
            txtHomePage.Text = connection.MetaInformation.ServerHomePageUrl;
        }

        private void OnWebSearch(object sender, EventArgs args)
        {
            // Variables are expanded only for this browser launch; the stored URL keeps them
            // unexpanded.
            WebBrowserService.OpenBrowser(VariableManager.ReplaceVariables(txtHomePage.Text, connection));
        }
    }
}

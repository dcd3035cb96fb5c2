/*
 * Edits the Pleasant Password Server URL, port, username and password, either for the user's own
 * account settings or as seen from one credentials connection. With no connection, every field is
 * editable and is loaded from DataSourceService.UserSettings. With a connection, the host group is
 * editable and filled from user settings only when UseMyAccountSettingsForHost is set, and the
 * account group only when UseMyAccountSettings is set. Otherwise each group shows the connection's
 * own values, disabled. OnOk writes back only the groups that came from user settings.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Resources;
using Daldevel.Utils;
using Gtk;
using System;
using Action = System.Action;

namespace Client.Windows
{
    public class PleasantPasswordServerMyAccountSettingsWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtServiceUrl;
        [Builder.Object] private readonly SpinButton spinPort;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Button butClear;
        [Builder.Object] private readonly Button butOk;

        [Builder.Object] private readonly SizeGroup sgHost;
        [Builder.Object] private readonly SizeGroup sgAccount;

        /// <summary>
        /// Null when the user is editing their own settings. This choice decides which fields are
        /// enabled, whether Clear is offered, what OnOk saves and how OK is enabled.
        /// </summary>
        private readonly Daldevel.RemoteDesktopManager.Business.CredentialsConnection connection;

        public PleasantPasswordServerMyAccountSettingsWindow(Daldevel.RemoteDesktopManager.Business.CredentialsConnection connection) : this(connection, Client.Helpers.BuilderHelper.CreateBuilder("Windows.PleasantPasswordServerMyAccountSettingsWindow"))
        {
        }

        private PleasantPasswordServerMyAccountSettingsWindow(Daldevel.RemoteDesktopManager.Business.CredentialsConnection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), txtPassword);

            // Clear is offered only when no connection is given.
            butClear.Sensitive = connection == null;

            // A null connection counts as true, so the host widgets are enabled and the host
            // values are loaded from user settings.
            sgHost.Widgets.ForEach(widget => widget.Sensitive = connection?.UseMyAccountSettingsForHost ?? true);
                
            if (connection?.UseMyAccountSettingsForHost ?? true)
            {
                txtServiceUrl.Text = DataSourceService.UserSettings.PleasantPasswordServerWebUrl;
                spinPort.Value = (int)DataSourceService.UserSettings.PleasantPasswordServerPort;
            }
            else
            {
                txtServiceUrl.Text = connection.PleasantPasswordServerWebUrl;
                spinPort.Value = (int)connection.PleasantPasswordServerPort;
            }

            sgAccount.Widgets.ForEach(widget => widget.Sensitive = connection?.UseMyAccountSettings ?? true);

            if (connection?.UseMyAccountSettings ?? true)
            {
                txtUsername.Text = DataSourceService.UserSettings.PleasantPasswordServerUserName;
                txtPassword.Text = DataSourceService.UserSettings.PleasantPasswordServerPassword;
            }
            else
            {
                txtUsername.Text = connection.PleasantPasswordServerUserName;
                txtPassword.Text = connection.PleasantPasswordServerPassword;
            }
        }

        /// <summary>
        /// Opens the server's web address in a browser, and the URL field must not be empty. A
        /// throwaway CredentialsConnection holding only the URL and the port lets
        /// PleasantPasswordServerReader build the Uri. The reader is disposed when the method ends.
        /// </summary>
        private void OnBrowse(object sender, System.EventArgs args)
        {
            if (string.IsNullOrEmpty(txtServiceUrl.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired, false);
                return;
            }
            
            var connection = new CredentialsConnection
            {
                PleasantPasswordServerWebUrl = txtServiceUrl.Text, 
                PleasantPasswordServerPort = (decimal)spinPort.Value
            };

            using var reader = new PleasantPasswordServerReader(connection);

            // Nothing is opened when the reader yields no Uri or an empty one.
            if (reader.Uri == null || string.IsNullOrEmpty(reader.Uri.ToString()))
                return;

            WebBrowserService.OpenBrowser(reader.Uri.ToString());
        }

        private void OnClear(object sender, System.EventArgs args)
        {
            txtServiceUrl.Text = string.Empty;
            spinPort.Value = 10001;
            txtUsername.Text = string.Empty;
            txtPassword.Text = string.Empty;
        }

        /// <summary>
        /// Copies each group to user settings only when that group was loaded from them. For
        /// example, with a connection that uses the account settings for the account but not for
        /// the host, only the username and password are written. The settings are saved only if at
        /// least one group was written.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            if (connection == null || connection.UseMyAccountSettingsForHost)
            {
                DataSourceService.UserSettings.PleasantPasswordServerWebUrl = txtServiceUrl.Text;
                DataSourceService.UserSettings.PleasantPasswordServerPort = (decimal)spinPort.Value;
            }

            if (connection == null || connection.UseMyAccountSettings)
            {
                DataSourceService.UserSettings.PleasantPasswordServerUserName = txtUsername.Text;
                DataSourceService.UserSettings.PleasantPasswordServerPassword = txtPassword.Text;
            }

            if (connection == null || connection.UseMyAccountSettings || connection.UseMyAccountSettingsForHost)
            {
                DataSourceService.SaveUserSettings();
            }
        }

        /// <summary>
        /// OK is enabled when the URL, username and password are all filled. With no connection, it
        /// is also enabled when the username and password are both empty or both filled, or when
        /// the URL is filled. For example, with no connection, an empty URL, username "a" and an
        /// empty password, every branch is false, so OK stays disabled.
        /// </summary>
        private void OnValueChange(object sender, System.EventArgs args)
        {
            butOk.Sensitive = (!string.IsNullOrEmpty(txtUsername.Text) && !string.IsNullOrEmpty(txtPassword.Text) && !string.IsNullOrEmpty(txtServiceUrl.Text)) || (connection == null && (string.IsNullOrEmpty(txtUsername.Text) == string.IsNullOrEmpty(txtPassword.Text) || !string.IsNullOrEmpty(txtServiceUrl.Text)));
        }
    }
}

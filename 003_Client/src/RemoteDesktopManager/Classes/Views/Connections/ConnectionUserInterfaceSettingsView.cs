/*
 * Edits a connection's tab presentation and ordering: the tab title, whether the tab stays open
 * after disconnecting, and the sort priority. LoadSettings copies the connection into the widgets
 * at construction, and Save copies them back and always reports success.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionUserInterfaceSettingsView : Grid, ISettingPage
    {
        #pragma warning disable 649
        [Builder.Object] private readonly Frame frameTabPage;
        [Builder.Object] private readonly Entry txtTabTitle;
        [Builder.Object] private readonly CheckButton chkKeepTabOpenOnDisconnect;
        [Builder.Object] private readonly SpinButton spinSortPriority;
        #pragma warning restore 649

        private readonly Connection connection;

        public ConnectionUserInterfaceSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionUserInterfaceSettingsView"))
        {

        }

        private ConnectionUserInterfaceSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            LoadSettings();
        }

        public bool Save()
        {
            connection.TabTitle = txtTabTitle.Text;
            // Only True loads as checked, so a stored Default shows unchecked and is saved back as
            // False.
            connection.PinEmbeddedMode = chkKeepTabOpenOnDisconnect.Active ? DefaultBoolean.True : DefaultBoolean.False;
            // ValueAsInt supplies the integer value of the spin button.
            connection.SortPriority = spinSortPriority.ValueAsInt;
            return true;
        }

        private void LoadSettings()
        {
            // The tab page frame is shown only for session connection types, and never for
            // RemoteWebBrowserSocialLogin.
            frameTabPage.Visible = ConnectionDefinitionService.IsSessionType(connection) && connection.ConnectionType != ConnectionType.RemoteWebBrowserSocialLogin;
            txtTabTitle.Text = connection.TabTitle;
            chkKeepTabOpenOnDisconnect.Active = connection.PinEmbeddedMode == DefaultBoolean.True;
            spinSortPriority.Value = connection.SortPriority;
        }
    }
}

/*
 * Settings window for the root entry. Its general page is the root general view, given the IsNew
 * flag; every other page and all saving come from the base window.
 */
using Client.Views.Connections.CredentialSettings;
using Client.Views.Connections;
using Client.Views.Connections.RootSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using static Client.SettingsViewFactories;

namespace Client.Windows
{
    public sealed class ConnectionRootSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionRootSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
            return new RootGeneralSettingsView(Connection, IsNew);
        }
    }
}

/*
 * Settings window for data entry connections. It reuses all of the base window's page selection
 * and saving, and adds only the data entry general page, built from the connection and its group.
 */
using Client.Views.Connections;
using Client.Views.Connections.DataEntrySettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using static Client.SettingsViewFactories;

namespace Client.Windows
{
    public sealed class ConnectionDataEntrySettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionDataEntrySettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
            return new DataEntryGeneralSettingsView(Connection, Connection.Group);
        }        
    }
}

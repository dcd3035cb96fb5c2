/*
 * Settings window for session connections. Its general page receives the connection's group path,
 * or the connection's own name when the group is an empty string.
 */
using Client.Views.Connections;
using Client.Views.Connections.ConnectionSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using static Client.SettingsViewFactories;

namespace Client.Windows
{
    public sealed class ConnectionSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
            // Only an exact empty string triggers the fallback to the name; a null group is passed
            // on unchanged.
            return new ConnectionGeneralSettingsView(Connection, Connection.Group == string.Empty ? Connection.Name : Connection.Group);
        }
    }
}

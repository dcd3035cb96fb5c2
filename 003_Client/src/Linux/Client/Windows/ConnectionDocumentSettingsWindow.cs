/*
 * Settings window for document connections. It adds nothing to the base window except the general
 * page, a document general view built from the connection and its group name.
 */
using Client.Views.Connections.DocumentSettings;
using Client.Views.Connections.RootSettings;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionDocumentSettingsWindow : BaseConnectionSettingsWindow
    {
        public ConnectionDocumentSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }

        protected override Widget GetGeneralSettings()
        {
            return new GeneralDocumentSettingsView(Connection, Connection.Group);
        }
    }
}

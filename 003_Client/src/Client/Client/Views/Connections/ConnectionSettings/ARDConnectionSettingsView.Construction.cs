using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    // The layout constructor of the Apple Remote Desktop settings view: loads the widgets, then the entry's settings.
    public partial class ARDConnectionSettingsView
    {
        private ARDConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Widgets are bound to the fields before LoadSettings fills them. The connection is
            // stored before loading.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.LoadSettings(connection);
        }
    }
}

using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    // The layout constructor of the VNC settings view: loads the widgets, then the entry's VNC settings.
    public partial class VNCConnectionSettingsView
    {
        /// <summary>
        /// Wraps the native widget named "MainWidget" of the builder, so the builder must hold that
        /// object.
        /// </summary>
        private VNCConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Connects the builder's widgets to this view's fields; it runs first because
            // everything below uses them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.conn = connection;
            // NOTHING is the last choice of the list.
            this.availableVNCKeys = new[]
            {
                VNCKeySymbol.XK_Alt_L, VNCKeySymbol.XK_Alt_R, VNCKeySymbol.XK_Control_L, VNCKeySymbol.XK_Control_R,
                VNCKeySymbol.XK_Shift_L, VNCKeySymbol.XK_Shift_R, VNCKeySymbol.XK_Win_L, VNCKeySymbol.XK_Win_R,
                VNCKeySymbol.XK_F1, VNCKeySymbol.XK_F2, VNCKeySymbol.XK_F3, VNCKeySymbol.XK_F4, VNCKeySymbol.XK_F5,
                VNCKeySymbol.XK_F6, VNCKeySymbol.XK_F7, VNCKeySymbol.XK_F8, VNCKeySymbol.XK_F9, VNCKeySymbol.XK_F10,
                VNCKeySymbol.XK_F11, VNCKeySymbol.XK_F12, VNCKeySymbol.XK_Pause, VNCKeySymbol.XK_Break,
                VNCKeySymbol.XK_Escape, VNCKeySymbol.XK_Delete, VNCKeySymbol.XK_Home, VNCKeySymbol.XK_Insert,
                VNCKeySymbol.XK_Page_Down, VNCKeySymbol.XK_Page_Up, VNCKeySymbol.XK_Return, VNCKeySymbol.XK_BackSpace,
                VNCKeySymbol.NOTHING,
            };

            // Runs last, so the connection and the key list are already set.
            this.LoadSettings(connection);
        }
    }
}

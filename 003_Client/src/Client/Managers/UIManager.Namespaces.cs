// Debian's GTK# 3 has a Gtk.UIManager class, so in the client's views and windows (which use both Gtk and
// Daldevel.RemoteDesktopManager.Managers) the name UIManager is ambiguous. These names in the client's own
// namespaces are found before the imported ones and stand for the program's UIManager: they add nothing, its static
// members are reached through them.
namespace Client.Windows
{
    public sealed class UIManager : Daldevel.RemoteDesktopManager.Managers.UIManager
    {
        private UIManager()
        {
        }
    }
}

namespace Client.Views
{
    public sealed class UIManager : Daldevel.RemoteDesktopManager.Managers.UIManager
    {
        private UIManager()
        {
        }
    }
}

namespace Client.Menus
{
    public sealed class UIManager : Daldevel.RemoteDesktopManager.Managers.UIManager
    {
        private UIManager()
        {
        }
    }
}

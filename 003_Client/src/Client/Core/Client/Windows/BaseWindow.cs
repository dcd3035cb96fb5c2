/*
 * Base class for windows that register themselves with UIManager as modal when they are built and
 * unregister the first time they are hidden. Both constructors share Initialize, which also sets
 * the window icon from an embedded resource.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class BaseWindow : Gtk.Window
    {
        protected BaseWindow(Gtk.WindowType type) : base(type)
        {
            Initialize();
        }

        protected BaseWindow(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            UIManager.RegisterModalWindow(this);
            Icon = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceName("Resources.Images.icon.icns"));

            Hidden += OnHidden;
        }

        private void OnHidden(object sender, System.EventArgs args)
        {
            UIManager.UnregisterModalWindow();

            // Detaching the handler means a later hide cannot unregister a second time.
            Hidden -= OnHidden;
        }
    }
}

/*
 * Contract for an embedded connection view that extends IBaseEmbeddedView. It is set up from a
 * Connection and an OpenConnectionMode, connects and disconnects, and can be detached into a Gtk
 * Widget and attached again. It also lists special commands as Gtk menu items, runs them by name,
 * and builds thumbnails of a requested size.
 */
namespace Client.Interfaces
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gtk;
    using MenuItem = Gtk.MenuItem;

    public interface IEmbeddedView : IBaseEmbeddedView
    {
        bool CanClose { get; }

        bool CanLiveDisplay { get; }

        Connection Connection { get; }

        EmbeddedConnectionResult ConnectionResult { get; }

        bool IsDetachRequested { get; }

        void Attach();

        void Close();

        bool Connect();

        Widget Detach();

        void Disconnect();

        void ExecuteSpecialCommand(string name);

        void FocusContent();

        MenuItem[] GetSpecialCommands();

        ThumbnailInfo GetThumbnail(int width, int height);

        void Reconnect();

        void RequestDetach();

        bool Setup(Connection connection, OpenConnectionMode mode);

        void Terminate();
    }
}

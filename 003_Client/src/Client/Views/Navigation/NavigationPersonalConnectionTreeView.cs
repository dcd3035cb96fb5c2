/*
 * Shows the user's private connections in a tree set to ConnectionViewMode.Private.
 * LoadPersonalConnections refreshes PrivateConnectionManager, then loads its list into the tree.
 * Double-click opens a connection, right-click shows the session menu and selection is forwarded
 * to EmbeddedViewManager, all as in the main connection view.
 */
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;

namespace Client.Views.Navigation
{
    public class NavigationPersonalConnectionTreeView : Gtk.Box
    {
        public NavigationPersonalConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationPersonalConnectionTreeView")) { }

        public ConnectionTreeView ConnectionTree { get; }

        private NavigationPersonalConnectionTreeView(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            ConnectionTree = new ConnectionTreeView(builder.GetObject("connectionTree").Handle)
            {
                ViewMode = ConnectionViewMode.Private
            };

            ConnectionTree.OnDoubleClick += OnDoubleClick;
            ConnectionTree.OnRightClick += OnRightClick;
            ConnectionTree.OnSelectionChange += OnSelectionChange;

            // Options, custom security, data source settings and policy must all allow drag and
            // drop; any one of them keeps it off.
            if (!OptionManager.Options.DisableDragAndDrop && SecurityManager.CustomSecurity.AllowDragAndDrop
                && !ConnectionManager.DataSourceSettings.DisableDragAndDrop && !PolicyManager.Policy.DisableDragAndDrop)
                ConnectionTree.EnableDragDrop();
        }

        public void LoadPersonalConnections()
        {
            // Refresh runs first so the list handed to the tree reflects that refresh.
            PrivateConnectionManager.Refresh();
            ConnectionTree.LoadConnectionList(PrivateConnectionManager.Connections, true);
        }
        
        private void OnDoubleClick(IConnectionSource source)
        {
            Connection connection = source.CurrentConnection;
            // A null connection, or one that is already open, is ignored.
            if (connection != null && !OpenedConnectionManager.IsOpened(connection))
                ActionManager.OpenConnection(connection);
        }

        private void OnRightClick(IConnectionSource source)
        {
            SessionMenu menu = new SessionMenu(source);
            menu.Popup();
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            EmbeddedViewManager.ConnectionDidChange(source);

            Connection connection = source.CurrentConnection;
            if (EmbeddedViewManager.IsConnectionFocused(connection))
                return;

            // A connection that can't be focused brings up the dashboard only when a connection
            // exists and AutoFocusDashboard is on. Otherwise the tab is focused through
            // ThreadManager.Push, but only with AutoFocusTabOnItemSelect on.
            if (!ConnectionManager.CanFocusConnection(connection))
            {
                if (connection != null && OptionManager.Options.AutoFocusDashboard)
                    EmbeddedViewManager.FocusDashboard();

                return;
            }

            if (OptionManager.Options.AutoFocusTabOnItemSelect)
                ThreadManager.Push(() => ConnectionManager.FocusConnection(connection), 100);
        }
    }
}

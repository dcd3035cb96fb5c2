/*
 * Shows favorite connections in a tree that also holds custom folders, kept in a
 * FavoriteCustomFolderManager that is shared with the tree control. LoadFavoriteConnections
 * applies the filter and sub-connection menu states, then reloads the favorites and keeps the
 * selected connection. The folder buttons read CurrentCustomFolder to decide where a new folder
 * goes or which folder is deleted. Selection changes toggle those buttons before the selection is
 * passed on to EmbeddedViewManager.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Client.Windows;

namespace Client.Views.Navigation
{

    public class NavigationFavoritesConnectionTreeView : Gtk.Box
    {
        private const int CONNECTIONSTORE_COLUMN_NAME = 1;
        private const int CONNECTIONSTORE_COLUMN_VALUE = 2;

        /// <summary>
        /// The constructor hands this same instance to ConnectionTree, so folders added or deleted
        /// by the handlers are what the tree shows on the next load.
        /// </summary>
        private readonly FavoriteCustomFolderManager favoriteCustomFolderManager = new FavoriteCustomFolderManager();

        public NavigationFavoritesConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationFavoritesConnectionTreeView")) { }
        [Builder.Object] private readonly TreeStore connectionsStore;
        [Builder.Object] private readonly Box repositoryContainer;
        [Builder.Object] private readonly Button butNewFolder;
        [Builder.Object] private readonly Button butDeleteFolder;
        [Builder.Object] private readonly CheckMenuItem mnuApplyFilter;
        [Builder.Object] private readonly CheckMenuItem mnuShowSubConnections;
        [Builder.Object] private readonly Menu mnuSubmenu;
        public ConnectionTreeView ConnectionTree { get; }

        public string CurrentCustomFolder
        {
            get
            {
                // The first row of the model is treated as the root and gives an empty string.
                // Otherwise the name column is read, then replaced by the folder name from the
                // value column of the selected row. The result is null when that row holds no
                // ICustomConnectionFolder.
                ConnectionTree.Selection.GetSelected(out var iter);

                ConnectionTree.Model.GetIterFirst(out var first);
                if (first.Equals(iter))
                {
                    return String.Empty;
                }

                string name = ConnectionTree.Model.GetValue(iter, CONNECTIONSTORE_COLUMN_NAME) as string;

                ConnectionTree.Selection.SelectedForeach((model, path, treeIter) =>
                {
                    var folder = model.GetValue(treeIter, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder;
                    name = folder?.Name;
                });

                return name;
            }
        }
        
        private NavigationFavoritesConnectionTreeView(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(mnuSubmenu);

            ConnectionTree = new ConnectionTreeView(builder.GetObject("connectionTree").Handle)
            {
                ViewMode = ConnectionViewMode.Favorite,
                CustomFolderManager = favoriteCustomFolderManager
            };

            ConnectionTree.OnDoubleClick += OnDoubleClick;
            ConnectionTree.OnRightClick += OnRightClick;
            ConnectionTree.OnSelectionChange += OnSelectionChange;
            
            // The menu checks start from the saved options. The delete button stays hidden until
            // OnSelectionChange finds a folder with no children.
            mnuShowSubConnections.Active = OptionManager.Options.FavoriteShowSubConnections;
            mnuApplyFilter.Active = OptionManager.Options.FavoriteApplyFilter;

            butDeleteFolder.Visible = false;

            ShowAll();
        }
        
        public void LoadFavoriteConnections()
        {
            ConnectionTree.ShowAll();
            // The menu states are read here, not in their toggle handlers, so a changed check
            // takes effect on the next load.
            ConnectionTree.UseOptionFilter = mnuApplyFilter.Active;
            ConnectionTree.IgnoreSubConnection = !mnuShowSubConnections.Active;

            // Every favorite's formatted name is reset before the reload. The selected connection
            // is captured before LoadConnectionList replaces the rows and is selected again
            // afterwards.
            foreach (var favoriteConn in FavoriteManager.GetFavorites(FavoriteView.All))
            {
                favoriteConn.ResetNameFormatted();
            }

            Connection selectedConnection = ConnectionTree.CurrentConnection;                      
            ConnectionTree.LoadConnectionList(FavoriteManager.GetFavorites(FavoriteView.All), true);
            ConnectionTree.SelectConnection(selectedConnection);            
        }
        private void OnShowSubConnections(object sender, EventArgs args)
        {
            // Only the option is saved; the tree shows the change after the next
            // LoadFavoriteConnections.
            OptionManager.Options.FavoriteShowSubConnections = mnuShowSubConnections.Active;
            OptionManager.SaveAllOptions();
        }
        private void OnApplyFilter(object sender, EventArgs args)
        {
            OptionManager.Options.FavoriteApplyFilter = mnuApplyFilter.Active;
            OptionManager.SaveAllOptions();
        }
        
        private void OnDoubleClick(IConnectionSource source)
        {
            Connection connection = source.CurrentConnection;
            if (connection != null && !OpenedConnectionManager.IsOpened(connection))
                ActionManager.OpenConnection(connection);
        }

        private void OnNewFolder(object sender, EventArgs args)
        {
            // CurrentCustomFolder is read again when adding, so the new folder goes under the
            // selected folder, or under the root when the first row is selected. The dialog is
            // destroyed whether or not it returned Ok.
            var window = new NewFavoriteFolderWindow(CurrentCustomFolder);
            if(window.Run() == (int)ResponseType.Ok)
            {
                favoriteCustomFolderManager.AddFolder(CurrentCustomFolder, window.Folder);
                LoadFavoriteConnections();
            }
            window.Destroy();
        }

        private void OnDeleteFolder(object sender, EventArgs args)
        {
            // The delete button is shown only for a selected folder without children; see
            // OnSelectionChange.
            favoriteCustomFolderManager.DeleteFolder(CurrentCustomFolder);
            LoadFavoriteConnections();
        }

        private void OnRightClick(IConnectionSource source)
        {
            SessionMenu menu = new SessionMenu(source);
            menu.Popup();
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            ICustomConnectionFolder folder;
            TreeIter first = TreeIter.Zero;
            // Both buttons start hidden and are set from the selected row. Delete is shown for a
            // custom folder with no children, and New Folder for the first row or any custom
            // folder. With nothing selected, both stay hidden.
            this.butDeleteFolder.Visible = false;
            this.butNewFolder.Visible = false;
            ConnectionTree.Model.GetIterFirst(out first);
            ConnectionTree.Selection.SelectedForeach((model, path, treeIter) =>
            {
                folder = model.GetValue(treeIter, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder;
                this.butDeleteFolder.Visible = folder != null && !model.IterHasChild(treeIter);
                this.butNewFolder.Visible = first.Equals(treeIter) || folder != null;
            });

            EmbeddedViewManager.ConnectionDidChange(source);

            // When AutoFocusTabOnItemSelect is off, the handler stops after notifying
            // EmbeddedViewManager. Unlike the main and personal views, no dashboard is focused
            // here.
            if (!OptionManager.Options.AutoFocusTabOnItemSelect)
                return;

            Connection connection = source.CurrentConnection;
            if (EmbeddedViewManager.IsConnectionFocused(connection))
                return;

            if (!ConnectionManager.CanFocusConnection(connection))
                return;

            ThreadManager.Push(() => ConnectionManager.FocusConnection(connection), 100);
        }
    }
}

/*
 * Hosts the main connection tree with two combo boxes that pick the active data source and
 * repository. The constructor loads the widgets from a builder, hooks the tree's click and
 * selection events and fills both combos. Callers refresh the combos later through
 * RefreshDataSources and RefreshRepositories. Each combo row stores an icon, a name and the entity
 * itself, and the handlers read the entity back by column index to switch ConnectionManager or
 * RepositoryManager.
 */
using System;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;

namespace Client.Views.Navigation
{

    public class NavigationConnectionTreeView : Box
    {
        /// <summary>
        /// Combo rows are appended as (icon, name, entity), so index 1 is the displayed text and
        /// index 2 the stored object.
        /// </summary>
        private const int DATASOURCE_COLUMN_NAME = 1;
        private const int DATASOURCE_LIST_COLUMN_DATASOURCE = 2;

        private const int REPO_LIST_COLUMN_NAME = 1;
        private const int REPO_LIST_COLUMN_OBJECT = 2;

        public NavigationConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationConnectionTreeView")) { }

        [Builder.Object] private readonly ComboBox dataSourceList;
        [Builder.Object] private readonly Box repositoryContainer;
        [Builder.Object] private readonly ComboBox repositoryList;

        public ConnectionTreeView ConnectionTree { get; }

        private RepositoryEntity currentRepository;

        private NavigationConnectionTreeView(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            ConnectionTree = new ConnectionTreeView(builder.GetObject("connectionTree").Handle);
            ConnectionTree.OnDoubleClick += OnDoubleClick;
            ConnectionTree.OnRightClick += OnRightClick;
            ConnectionTree.OnSelectionChange += OnSelectionChange;

            // Drag and drop is enabled only when the user options, custom security, data source
            // settings and policy all allow it; any one of them keeps it off.
            if (!OptionManager.Options.DisableDragAndDrop && SecurityManager.CustomSecurity.AllowDragAndDrop
                && !ConnectionManager.DataSourceSettings.DisableDragAndDrop && !PolicyManager.Policy.DisableDragAndDrop)
                ConnectionTree.EnableDragDrop();

            RefreshDataSources();
            RefreshRepositories();
            
            // Cells[1] is the name renderer; if it is not a CellRendererText the cast gives null
            // and long names are not cut with an ellipsis.
            var repoCell = repositoryList.Cells[REPO_LIST_COLUMN_NAME] as CellRendererText;
            if (repoCell != null)
                repoCell.Ellipsize = Pango.EllipsizeMode.End;
            
            var dataSourceCell = dataSourceList.Cells[DATASOURCE_COLUMN_NAME] as CellRendererText;
            if (dataSourceCell != null)
                dataSourceCell.Ellipsize = Pango.EllipsizeMode.End;
        }

        public void ChangeDatasource()
        {
            // Returning true from the Foreach callback stops at the first row whose data source ID
            // equals ConnectionManager.DataSource.ID. If no row matches, selectedEntry stays
            // TreeIter.Zero.
            TreeIter selectedEntry = TreeIter.Zero;

            var connId = ConnectionManager.DataSource.ID;

            ((ListStore)dataSourceList.Model).Foreach((model, treePath, iter) =>
            {
                var ds = (BaseConnectionDataSource)dataSourceList.Model.GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);
                if (connId != ds.ID)
                    return false;

                selectedEntry = iter;
                return true;
            });

            dataSourceList.SetActiveIter(selectedEntry);
        }
        
        public void RefreshDataSources()
        {
            // When the model is not a ListStore, nothing is appended and each iterator falls back
            // to TreeIter.Zero. The current data source's row is made active as the list is built.
            ListStore model = dataSourceList.Model as ListStore;
            model?.Clear();
           
            foreach (var ds in DataSourceManager.DataSources)
            {
                TreeIter iter = model?.AppendValues(
                    ds.ImageSmall.ToPixbuf(),
                    ds.Name,
                    ds
                ) ?? TreeIter.Zero;

                if (ds.ID == ConnectionManager.DataSource.ID)
                    dataSourceList.SetActiveIter(iter);
            }
        }

        public void RefreshRepositories(bool reload = false)
        {
            // With reload set, RepositoryManager.Refresh(true) runs before the rows are rebuilt;
            // OnRepositoryRefresh takes this path.
            if (reload)
                RepositoryManager.Refresh(true);

            RepositoryEntity currentRepository = RepositoryManager.Repository;

            // The switcher needs support for repositories and switching, at least two
            // repositories, and a location option other than Username. With one repository the
            // container is hidden and the method returns before Clear, so the old rows stay in the
            // model.
            bool visible = RepositoryManager.IsSupported
                           && RepositoryManager.RepositorySwitchSupported
                           && RepositoryManager.Repositories.Length > 1
                           && OptionManager.Options.RepositoryLocation != RepositoryLocation.Username;

            repositoryContainer.Visible = visible;
            if (!visible) return;

            ListStore model = repositoryList.Model as ListStore;
            model?.Clear();

            Pixbuf image = ImageResources.RibbonRepositorySmall.ToPixbuf();
            foreach (var repo in RepositoryManager.Repositories)
            {
                TreeIter iter = model?.AppendValues(image, repo.Name, repo) ?? TreeIter.Zero;

                if (repo.ID == currentRepository.ID)
                    repositoryList.SetActiveIter(iter);
            }
        }

        private void OnDataSources(object sender, EventArgs args)
        {
            ActionManager.EditDataSource();
        }

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            // Nothing changes when no row is active or DataSourceManager.DisableDataSourceChanged
            // is set.
            if (!dataSourceList.GetActiveIter(out TreeIter iter)
                || DataSourceManager.DisableDataSourceChanged)
                return;

            var ds = (BaseConnectionDataSource)((ListStore)dataSourceList.Model).GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);
            // The loaded data is cleared before the new data source is assigned. The choice is
            // saved as the default only when ReOpenLastDatasource is on and the data source is not
            // already the default.
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = ds;
            if (OptionManager.Options.ReOpenLastDatasource && !ds.IsDefault)
            {
                OptionManager.SetDataSourceToDefault(ds.ID);
                OptionManager.SaveOptions();
            }
        }

        private void OnDoubleClick(IConnectionSource source)
        {
            // A null CurrentConnection is ignored, and a connection that is already open is not
            // opened again.
            Connection connection = source.CurrentConnection;
            if (connection != null && !OpenedConnectionManager.IsOpened(connection))
                ActionManager.OpenConnection(connection);
        }

        private void OnRepositoryChanged(object sender, EventArgs args)
        {
            if (!repositoryList.GetActiveIter(out TreeIter iter)) return;

            RepositoryEntity repo = (RepositoryEntity)((ListStore)repositoryList.Model).GetValue(iter, REPO_LIST_COLUMN_OBJECT);
            if (repo == null) return;

            // OnRepositorySearch passes currentRepository to the selection dialog and compares IDs
            // against it.
            currentRepository = repo;
            RepositoryManager.ChangeRepository(repo.ID);
        }

        private void OnRepositoryRefresh(object sender, EventArgs args)
        {
            RefreshRepositories(true);
        }

        private void OnRepositorySearch(object sender, EventArgs args)
        {
            // A null result or the current repository leaves the combo as it is. Otherwise the row
            // with the same ID becomes active, and the Foreach stops there.
            RepositoryEntity repo = ActionManager.SelectRepository(currentRepository);
            if (repo == null || repo.ID == currentRepository.ID) return;

            repositoryList.Model.Foreach((model, path, iter) =>
            {
                if (((RepositoryEntity)repositoryList.Model.GetValue(iter, REPO_LIST_COLUMN_OBJECT)).ID == repo.ID)
                {
                    repositoryList.SetActiveIter(iter);
                    return true;
                }

                return false;
            });
        }

        private void OnRightClick(IConnectionSource source)
        {
            SessionMenu menu = new SessionMenu(source);
            menu.Popup();
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            // EmbeddedViewManager learns of the selection before any focus decision. An already
            // focused view ends the handler. A connection that can't be focused brings up the
            // dashboard only when AutoFocusDashboard is on.
            EmbeddedViewManager.ConnectionDidChange(source);

            Connection connection = source.CurrentConnection;
            if (EmbeddedViewManager.IsConnectionFocused(connection))
                return;

            if (!ConnectionManager.CanFocusConnection(connection))
            {
                if (connection != null && OptionManager.Options.AutoFocusDashboard)
                    EmbeddedViewManager.FocusDashboard();

                return;
            }

            // The focus call is queued through ThreadManager.Push with 100 instead of running
            // inside the selection handler.
            if (OptionManager.Options.AutoFocusTabOnItemSelect)
                ThreadManager.Push(() => ConnectionManager.FocusConnection(connection), 100);
        }
    }
}

using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Gtk;

namespace Client.Windows.Select
{
    /// <summary>
    /// Lets the user pick one repository from a filterable list. The chosen entity is in Repository
    /// after OK.
    /// </summary>
    public class SelectRepositoryWindow : BaseModalDialog
    {
        #region Private Constants

        private const int NAME_COL_INDEX = 1;
        private const int OBJECT_COL_INDEX = 2;

        #endregion Private Constants

        #region Private Fields

        [Builder.Object]
        private readonly Gtk.Button butOk;
        [Builder.Object]
        private readonly SearchEntry seSearchRepo;
        [Builder.Object]
        private readonly TreeView tvRepositories;

        #endregion Private Fields

        #region Public Constructors

        public SelectRepositoryWindow(RepositoryEntity[] repositories, RepositoryEntity initialSelection) : this(repositories, initialSelection, BuilderHelper.CreateBuilder("Windows.Select.SelectRepositoryWindow")) { }

        private SelectRepositoryWindow
        (
            RepositoryEntity[] repositories,
            RepositoryEntity initialSelection,
            Builder builder
        ) : base(builder.GetObject("SelectRepositoryWindow").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Gets the list store from within the filter model
            if
            (
                !(tvRepositories.Model is TreeModelFilter   modelFilter) ||
                !(modelFilter.ChildModel is ListStore       listStore  )
            ) return;

            modelFilter.VisibleFunc = VisibleFunc;

            Pixbuf repositoryImage = ImageResources.RibbonRepositoryLarge.ToPixbuf();

            foreach (RepositoryEntity repository in repositories)
            {
                // Column 1 holds the name used by the filter and column 2 holds the entity read on
                // selection.
                TreeIter iter = listStore.AppendValues(repositoryImage, repository.Name, repository, 5, 5, 13000);

                // Verifies if the repository is the initial selection
                if (repository.ID == initialSelection?.ID)
                {
                    // The view shows the filter model, so the child iter has to be converted
                    // before selecting. Handlers are already connected, so this also sets
                    // Repository and enables OK.
                    tvRepositories.Selection.SelectIter(modelFilter.ConvertChildIterToIter(iter));
                }
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public RepositoryEntity Repository { get; private set; }

        #endregion Public Properties

        #region Private Properties

        private string SearchText { get; set; }

        #endregion Private Properties

        #region Private Methods

        #region Callback

        // Custom filter function (called for each row to determine visibility)
        private bool VisibleFunc(ITreeModel model, TreeIter iter)
        {
            // Gets the object value stored at the given model location
            object value = model.GetValue(iter, NAME_COL_INDEX);

            // Verifies if the value is a valid repository name
            if (!(value is string repositoryName) || string.IsNullOrEmpty(repositoryName))
                return false;

            // Verifies if the repository name contains the search text
            return string.IsNullOrEmpty(SearchText) || repositoryName.ToUpper().Contains(SearchText);
        }

        /// <summary>
        /// ConnectBefore makes this handler run before the tree view's own button handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            // Gets the EventButton instance
            EventButton eventButton = args.Event;

            // Gets the event mouse position
            int x = (int) eventButton.X;
            int y = (int) eventButton.Y;

            // Verifies if the event type is from a double click
            if (eventButton.Type == Gdk.EventType.TwoButtonPress)
            {
                // Verifies if the click was applied on a valid row
                if (!tvRepositories.GetPathAtPos(x, y, out TreePath path))
                    return;

                // OK acts on the current selection, not on the clicked path. The path is only used
                // to ignore double clicks outside the rows.
                OnOk(this, EventArgs.Empty);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Repository = null;
            Respond((Gtk.ResponseType) Gtk.ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Verifies if there is a selected repository
            if (!tvRepositories.Selection.GetSelected(out TreeIter iter))
                return;

            // Repository was already set by OnSelectionChanged, so OK only closes the dialog.
            Respond((Gtk.ResponseType) Gtk.ResponseType.Ok);
            Hide();
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            // Verifies if there is a valid sender
            if (!(sender is SearchEntry searchEntry))
                return;

            // Updates the search text from the filter function
            SearchText = searchEntry.Text.ToUpper();

            // Applies the latest filter
            (tvRepositories.Model as TreeModelFilter)?.Refilter();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            if (tvRepositories.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                Repository = (RepositoryEntity) model.GetValue(iter, OBJECT_COL_INDEX);
            }
            else
            {
                Repository = null;
            }

            butOk.Sensitive = (Repository != null);
        }

        #endregion Callback

        #endregion Private Methods
    }
}

/*
 * Lists items from the server reached through TeamPassHelper, grouped by folder, and returns the
 * item the user picks. OnRefresh points the static TeamPassHelper at the host and API key, then
 * fetches and caches the user's folders. RefreshTree then fetches each folder's items, keeps the
 * ones whose label matches the search, and builds a root → folder → item tree. Every call runs
 * through Task.Run and is waited on with Result, so each call blocks until the server answers. A
 * search change rebuilds the tree, which fetches every folder's items again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

using Gdk;

using Gtk;

using TeamPassManagement;

using Client.Helpers;

namespace Client.Windows.Select
{
    public class SelectTeamPassEntryWindow : BaseModalDialog
    {
        
#pragma warning disable 649
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeTeamPass;
        [Builder.Object] private readonly TreeStore storeTeamPass;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        // Tree column indexes
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        /// <summary>
        /// Column 2 holds the TeamPassFolder on folder rows, the TeamPassItem on item rows, and
        /// null on the root.
        /// </summary>
        private const int MODEL_COLUMN_ITEM = 2;

        private readonly string host;
        private readonly string apiKey;
        private readonly string username;
        /// <summary>
        /// Folders from the last successful fetch; null until a fetch succeeds.
        /// </summary>
        private TeamPassFolder[] entries;
        
        public SelectTeamPassEntryWindow(string host, string apiKey, string username)
            : this(host, apiKey, username, BuilderHelper.CreateBuilder("Windows.Select.SelectTeamPassEntryWindow"))
        {

        }

        private SelectTeamPassEntryWindow(string host, string apiKey, string username, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.host = host;
            this.apiKey = apiKey;
            this.username = username;

            // Loads the entries when the dialog opens, by clicking the refresh button.
            butRefresh.Click();
        }
        
#pragma warning restore 649

        public TeamPassItem SelectedTeamPassItem
        {
            get
            {
                if (!treeTeamPass.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    return null;
                }

                // Folder rows hold a TeamPassFolder, so the as-cast gives null for them and for
                // the root.
                return model.GetValue(iter, MODEL_COLUMN_ITEM) as TeamPassItem;
            }
        }

        private void RefreshTree()
        {
            // Before any successful fetch, the store is left as it is.
            if (entries == null)
            {
                return;
            }

            storeTeamPass.Clear();

            var root = storeTeamPass.AppendValues(username, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            foreach (TeamPassFolder folder in entries)
            {
                TeamPassItem[] items;
                try
                {
                    // Result waits for the call and wraps any failure in an AggregateException.
                    items = Task.Run(() => TeamPassHelper.GetItemsInFolder(folder.ID)).Result
                                           .Where(item => item.Label.ToUpper()
                                                              .Contains(txtSearch?.Text.ToUpper() ?? string.Empty)).ToArray();
                }
                catch (AggregateException ex)
                {
                    UIManager.ShowErrorMessage(ex.InnerException?.Message ?? ex.Message);
                    // The loop stops at the first failing folder, and folders added before it stay
                    // in the tree.
                    break;
                }

                // Folders with no matching items are left out entirely.
                if (items.Length == 0)
                {
                    continue;
                }

                var iterFolder = storeTeamPass.AppendValues(root, folder.Title, ImageResources.GroupFolderSmall.ToPixbuf(), folder);

                foreach (TeamPassItem item in items)
                {
                    storeTeamPass.AppendValues(iterFolder, item.Label, ImageResources.CredentialTeampassSmall.ToPixbuf(), item);
                }
            }

            treeTeamPass.ExpandAll();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            // TeamPassHelper's settings are static, so they are set again on each refresh before
            // any request.
            TeamPassHelper.Uri = host;
            TeamPassHelper.ApiKey = apiKey;
            try
            {
                entries = Task.Run(() => TeamPassHelper.GetFolders(username)).Result.ToArray();
            }
            catch (AggregateException ex)
            {
                // On failure, entries keeps its previous value, so the rebuild below shows the
                // folders from the last successful load.
                UIManager.ShowErrorMessage(ex.InnerException?.Message ?? ex.Message);
            }

            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedTeamPassItem != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }
    }
}

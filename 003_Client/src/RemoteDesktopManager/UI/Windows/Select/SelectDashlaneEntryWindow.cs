using Gtk;
using PasswordManagerAccess.Dashlane;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    /// <summary>
    /// Modal dialog listing the accounts of a Dashlane vault, searchable by name, URL or note.
    /// </summary>
    public class SelectDashlaneEntryWindow : BaseModalDialog
    {
        #region Model
        /// <summary>
        /// The same indexes address model columns and treeVault.Columns. The view's first three
        /// columns must follow the model order.
        /// </summary>
        private const int MODEL_COLUMN_NAME    = 0;
        private const int MODEL_COLUMN_URL     = 1;
        private const int MODEL_COLUMN_NOTE    = 2;
        private const int MODEL_COLUMN_ACCOUNT = 3;
        #endregion

        #region UI (Gtk.Builder.ObjectAttribute)
        [Gtk.Builder.ObjectAttribute]
        private readonly SearchEntry txtSearch = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeView treeVault = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeModelFilter storeFiltered = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeStore storeVault = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Button butOk = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Button butRefresh = null;
        #endregion

        private readonly Vault vault;

        public SelectDashlaneEntryWindow(Vault vault) : this(vault, BuilderHelper.CreateBuilder("Windows.Select.SelectDashlaneEntryWindow")) { }
        private SelectDashlaneEntryWindow(Vault vault, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.vault = vault;

            this.treeVault.Columns[MODEL_COLUMN_URL].Title   = UIResources.lblUrl;
            this.treeVault.Columns[MODEL_COLUMN_NAME].Title  = UIResources.lblName;
            this.treeVault.Columns[MODEL_COLUMN_NOTE].Title  = UIResources.lblNote;
            // Only text renderers get the ellipsis. Any other renderer type is left as it is.
            var urlRenderer = this.treeVault.Columns[MODEL_COLUMN_URL].Cells[0] as Gtk.CellRendererText;
            if (urlRenderer != null)
                urlRenderer.Ellipsize  = Pango.EllipsizeMode.End;
            var nameRenderer = this.treeVault.Columns[MODEL_COLUMN_NAME].Cells[0] as Gtk.CellRendererText;
            if (nameRenderer != null)
                nameRenderer.Ellipsize = Pango.EllipsizeMode.End;
            var noteRenderer = this.treeVault.Columns[MODEL_COLUMN_NOTE].Cells[0] as Gtk.CellRendererText;
            if (noteRenderer != null)
                noteRenderer.Ellipsize = Pango.EllipsizeMode.End;

            this.InitializeTree();

            // A row shows when the search text is a case-insensitive substring of its name, URL or
            // note. Null values count as empty.
            storeFiltered.VisibleFunc = (model, iter) =>
            {
                var name = (model.GetValue(iter, MODEL_COLUMN_NAME) as string) ?? string.Empty;
                var url = (model.GetValue(iter, MODEL_COLUMN_URL) as string) ?? string.Empty;
                var note = (model.GetValue(iter, MODEL_COLUMN_NOTE) as string) ?? string.Empty;
                return name.ToUpper().Contains(this.txtSearch.Text.ToUpper()) || url.ToUpper().Contains(this.txtSearch.Text.ToUpper()) || note.ToUpper().Contains(this.txtSearch.Text.ToUpper());
            };

            // OnButRefresh rebuilds the store and refilters. It runs after VisibleFunc is set, so
            // the first display is already filtered.
            this.butRefresh.Click();

        }

        public Account SelectedAccount
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                if (!treeVault.Selection.GetSelected(out model, out iter))
                    return null;

                return model.GetValue(iter, MODEL_COLUMN_ACCOUNT) as Account;
            }
        }

        /// <summary>
        /// Reloads every account from the vault. A null vault leaves the store empty.
        /// </summary>
        private void InitializeTree()
        {
            this.storeVault.Clear();

            if (this.vault == null)
                return;

            foreach (var account in this.vault.Accounts)
            {
                this.storeVault.AppendValues(account.Name, account.Url, account.Note, account);
            }
        }

        private void RefreshTree()
        {
            this.storeFiltered.Refilter();
            treeVault.ExpandAll();
        }

        #region Events
        private void OnButRefresh(object sender, System.EventArgs args)
        {
            this.InitializeTree();
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, System.EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Row activation accepts only when a selection has enabled Ok.
            if (this.butOk.Sensitive)
                this.butOk.Click();
        }

        private void OnSelectionChange(object sender, System.EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedAccount != null;
        }
        #endregion
    }
}

/*
 * Shows a given array of password list items for one connection, lets the user filter and pick
 * one, and hands the pick back through CurrentItem. The constructor fills the header from the
 * owning connection and loads the list. The search and refresh handlers rebuild the list from the
 * same in-memory array. Selecting a row turns the OK button on or off. Activating a row clicks OK,
 * which stores the selection, responds Ok and hides the dialog.
 */
using System;
using System.Linq;
using GLib;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows.Select
{
    public class SelectPasswordListEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// RefreshTree writes host, user, description and expiration text into columns 0 to 3, and
        /// the item object itself into this column.
        /// </summary>
        private const int MODEL_COLUMN_ITEM = 4;

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly Image imgConnection;
        [Builder.Object] private readonly Label lblGroup;
        [Builder.Object] private readonly Label lblName;
        [Builder.Object] private readonly TreeView treeView;
        [Builder.Object] private readonly SearchEntry txtSearch;

        private readonly PasswordListItem[] entries;

        public SelectPasswordListEntryWindow(PasswordListItem[] passwords, Connection owner) : this(passwords, owner, BuilderHelper.CreateBuilder("Windows.Select.SelectPasswordListEntryWindow"))
        {

        }

        /// <summary>
        /// Autoconnect fills the Builder.Object fields, so it must run before any of them is used
        /// below.
        /// </summary>
        private SelectPasswordListEntryWindow(PasswordListItem[] passwords, Connection owner, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.entries = passwords;

            this.imgConnection.Pixbuf = (Gdk.Pixbuf) owner.LargeImage;
            this.lblName.Text = owner.NameExpanded;
            this.lblGroup.Text = owner.GroupMain;
            
            this.RefreshTree();
        }

        /// <summary>
        /// Set only by OnOk, so it stays null unless OK was pressed.
        /// </summary>
        public PasswordListItem CurrentItem { get; private set; }

        /// <summary>
        /// Reads the live tree selection and gives null when nothing is selected or the row holds
        /// no PasswordListItem.
        /// </summary>
        private PasswordListItem SelectedItem
        {
            get
            {
                if (!this.treeView.Selection.GetSelected(out ITreeModel model, out TreeIter iterContent))
                {
                    return null;
                }

                return model.GetValue(iterContent, MODEL_COLUMN_ITEM) as PasswordListItem;
            }
        }

        /// <summary>
        /// The method does nothing if the view's model is not a ListStore. The store is cleared
        /// before the null check, so a null array leaves an empty list.
        /// </summary>
        private void RefreshTree()
        {
            if (!(this.treeView.Model is ListStore store))
            {
                return;
            }

            store.Clear();

            if (this.entries == null)
            {
                return;
            }

            // Both sides are upper-cased, so matching ignores case: the text "srv" becomes "SRV"
            // and matches the host "db-srv01". An empty search matches every entry, because
            // Contains("") is true.
            var textSearch = this.txtSearch.Text.ToUpper();
            foreach (var entry in this.entries)
            {
                if (entry.Host.ToUpper().Contains(textSearch) || entry.User.ToUpper().Contains(textSearch) || entry.Description.ToUpper().Contains(textSearch))
                {
                    store.AppendValues(entry.Host, entry.User, entry.Description, entry.ExpirationDateTimeString, entry);
                }
            }
        }

        /// <summary>
        /// The selection is copied into CurrentItem before Hide, so the caller can read it after
        /// the dialog closes.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            this.CurrentItem = this.SelectedItem;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedItem != null;
        }

        /// <summary>
        /// A double-click or Enter only acts when OK is enabled, and it goes through the same OK
        /// click path.
        /// </summary>
        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }
    }
}

/*
 * Lists the password lists returned by a PasswordstateReader built from a credentials connection,
 * as child rows under one root row. InitializeTree loads every list sorted by its ToString text
 * and shows LastError if the reader reports one. The search handler reloads and keeps lists whose
 * ListName contains the search text. CurrentPasswordList exposes the selected RDMPasswordList. OK
 * is enabled only when that list's ID is not -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using GLib;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows.Select
{
    public class SelectPasswordstatePasswordListEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// The RDMPasswordList object is stored in this column. The root row holds null, so
        /// selecting the root gives no list.
        /// </summary>
        private const int COLUMN_PASSWORDLISTITEM_VALUE = 2;

        [Builder.Object] private Button butClear;
        [Builder.Object] private Button butOk;
        [Builder.Object] private Button butCollapseAll;
        [Builder.Object] private Button butExpandAll;
        [Builder.Object] private Entry txtSearch;
        [Builder.Object] private Image imgHeader;
        [Builder.Object] private Label lblHeader;
        [Builder.Object] private TreeView treeVault;
        [Builder.Object] private TreeStore storeVault;

        private readonly string credentialTarget;
        private readonly string username;
        private readonly string password;
        private readonly string selectedCredID;
        private TreePath selectedCredPath;
        private KeeperRecord[] credentialsList;
        private string searchString;
        private readonly CyberArkSafe[] cyberArkSafes;
        private readonly CredentialsConnection credentialsConnection;
        private readonly PasswordstateReader passwordstateReader;

        public SelectPasswordstatePasswordListEntryWindow(CredentialsConnection connectionCredentials) : this(connectionCredentials, BuilderHelper.CreateBuilder("Windows.Select.SelectPasswordstatePasswordListEntryWindow"))
        {
        }

        private SelectPasswordstatePasswordListEntryWindow(CredentialsConnection connectionCredentials, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.credentialsConnection = connectionCredentials;
            // The reader is created once here and reused by every reload.
            this.passwordstateReader = new PasswordstateReader(this.credentialsConnection);

            this.InitializeTree();
        }

        public RDMPasswordList CurrentPasswordList
        {
            get
            {
                if (!this.treeVault.Selection.GetSelected(out ITreeModel model, out TreeIter iterContent))
                {
                    return null;
                }

                return model.GetValue(iterContent, COLUMN_PASSWORDLISTITEM_VALUE) as RDMPasswordList;
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // For the root row the null list maps to -1, which keeps OK disabled.
            this.butOk.Sensitive = ((this.CurrentPasswordList?.PasswordListID ?? -1) != -1);
        }

        private void OnRowActivated(object sender, RowActivatedArgs e)
        {
            if (this.butOk.Sensitive)
            {
                butOk.Click();
            }
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            // The filter uses ListName, but the sort key is the full ToString text, and the label
            // comes from that text as well.
            var itemKeyValuePairs = this.passwordstateReader.GetPasswordLists().Select(pl => new KeyValuePair<string, RDMPasswordList>(pl.ToString(), pl)).Where(pl => pl.Value.ListName.ToUpper().Contains(txtSearch.Text.ToUpper())).OrderBy(kv => kv.Key).ToArray();
            this.LoadItemsInTreeView(itemKeyValuePairs);
        }

        private void InitializeTree()
        {
            if (passwordstateReader == null)
            {
                return;
            }

            var itemKeyValuePairs = this.passwordstateReader.GetPasswordLists().Select(pl => new KeyValuePair<string, RDMPasswordList>(pl.ToString(), pl)).OrderBy(kv => kv.Key).ToArray();
            // An error is shown, but the returned lists are loaded anyway.
            if (this.passwordstateReader.LastError != null)
            {
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(this.passwordstateReader.LastError.Message);
            }

            this.LoadItemsInTreeView(itemKeyValuePairs);
        }

        private void LoadItemsInTreeView(KeyValuePair<string, RDMPasswordList>[] itemKeyValuePairs)
        {
            this.storeVault.Clear();
            var root = this.storeVault.AppendValues(UIResources.gbPasswordList, ImageResources.CredentialPasswordstateSmall.ToPixbuf(), null);

            foreach (var itemKeyValuePair in itemKeyValuePairs)
            {
                // The label drops the first character of the item's ToString text, so that text
                // must be at least one character long. The row icon comes from the list's own
                // Image.
                this.storeVault.AppendValues(root, itemKeyValuePair.Value.ToString().Remove(0,1), itemKeyValuePair.Value.Image.ToPixbuf(), itemKeyValuePair.Value);
            }

            this.treeVault.ExpandAll();
        }
        
        private void OnButRefresh(object sender, EventArgs args)
        {
            // The search box is emptied before reloading so the full list shown matches it.
            this.txtSearch.Text = string.Empty;
            this.InitializeTree();
        }
    }
}

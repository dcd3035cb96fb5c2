/*
 * Reads the entries of a password safe database file and shows them as a folder tree. The tree's
 * root row is named after the file, and each entry sits under folders built from its
 * backslash-separated directory path. OnRefresh creates a new PasswordSafeReader, loads the
 * entries as UUID-to-path pairs and rebuilds the tree. The search handler rebuilds the tree from
 * the cached pairs, keeping only entries whose names contain the search text. Callers read
 * PasswordSafeUuid, PasswordSafeName and the reader after the dialog closes. OK is enabled only
 * when the selected row carries a UUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using GLib;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Windows.Select
{
    public class SelectPasswordSafeEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Folder rows, and the root row, store null in the UUID column. That null lets
        /// OnSelectionChange tell folder rows from entry rows.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_UUID = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treePasswordSafe;
        [Builder.Object] private readonly TreeStore storePasswordSafe;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly string database;
        /// <summary>
        /// Each Key is an entry UUID. Each Value is a path: its file-name part becomes the row
        /// label and its directory part sets where the row is nested.
        /// </summary>
        private KeyValuePair<string, string>[] itemKeyValuePairs;

        public SelectPasswordSafeEntryWindow(string database) : this(database, BuilderHelper.CreateBuilder("Windows.Select.SelectPasswordSafeEntryWindow"))
        {
        }

        private SelectPasswordSafeEntryWindow(string database, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.database = database;
            
            // The constructor triggers the refresh button instead of loading the entries directly.
            this.butRefresh.Click();
        }

        /// <summary>
        /// This is replaced on every refresh, so callers get the reader that produced the entries
        /// currently shown.
        /// </summary>
        public PasswordSafeReader PasswordSafeReader { get; private set; }

        /// <summary>
        /// Returns an empty string when nothing is selected, and null for folder rows, because
        /// their UUID column is null.
        /// </summary>
        public string PasswordSafeUuid
        {
            get
            {
                if (!this.treePasswordSafe.Selection.GetSelected(out ITreeModel model, out TreeIter iterContent))
                {
                    return string.Empty;
                }

                return model.GetValue(iterContent, MODEL_COLUMN_UUID) as string;
            }
        }

        public string PasswordSafeName
        {
            get
            {
                if (!this.treePasswordSafe.Selection.GetSelected(out ITreeModel model, out TreeIter iterContent))
                {
                    return string.Empty;
                }

                return model.GetValue(iterContent, MODEL_COLUMN_NAME) as string;
            }
        }

        /// <summary>
        /// The root row is always added first, even when there are no entries. A database path
        /// ending in work.psafe3 gives a root labelled work.
        /// </summary>
        private void RefreshTree()
        {
            this.storePasswordSafe.Clear();
            TreeIter rootNode = this.storePasswordSafe.AppendValues(System.IO.Path.GetFileNameWithoutExtension(this.database), ImageResources.GroupFolderSmall.ToPixbuf(), null);

            if (this.itemKeyValuePairs == null || this.itemKeyValuePairs.Length == 0)
            {
                return;
            }

            foreach (var kv in this.itemKeyValuePairs)
            {
                string entryName = FileManager.GetFileName(kv.Value);
                string entryDirectory = FileManager.GetDirectoryName(kv.Value);
                string entryUuid = kv.Key;

                // Only the entry name is filtered. Folders are created only on demand for matching
                // entries, so folders with no match never appear.
                if (entryName.ToUpper().Contains(this.txtSearch.Text.ToUpper()))
                {
                    this.storePasswordSafe.AppendValues(this.GetEntryNode(entryDirectory, rootNode), entryName, ImageResources.RibbonCredentialsSmall.ToPixbuf(), entryUuid);
                }
            }

            this.treePasswordSafe.ExpandAll();
        }

        /// <summary>
        /// Walks the path one segment at a time from the root. At each level it reuses a child row
        /// whose name equals the segment, or appends a new folder row. For example, "A\B" with an
        /// existing child A under the root moves into A; if A has no children yet, it appends B
        /// under A and returns B.
        /// </summary>
        private TreeIter GetEntryNode(string directory, TreeIter rootNode)
        {
            // Empty segments are removed, so leading, trailing or doubled backslashes add no blank
            // folders, and an empty directory returns the root itself.
            var folders = new Queue<string>(directory.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            TreeIter currentNode = rootNode;
            TreeIter childNode;

            foreach (var folder in folders)
            {
                if (!this.storePasswordSafe.IterHasChild(currentNode))
                {
                    currentNode = this.storePasswordSafe.AppendValues(currentNode, folder, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                }
                else
                {
                    this.storePasswordSafe.IterChildren(out childNode, currentNode);

                    bool nodeFound;
                    do
                    {
                        // A null name counts as empty. The comparison with the segment is exact
                        // and case-sensitive.
                        nodeFound = (this.storePasswordSafe.GetValue(childNode, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty).Equals(folder);
                    }
                    while (!nodeFound && this.storePasswordSafe.IterNext(ref childNode));

                    if (nodeFound)
                    {
                        currentNode = childNode;
                    }
                    else
                    {
                        currentNode = this.storePasswordSafe.AppendValues(currentNode, folder, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                    }
                }
            }
            
            return currentNode;
        }

        /// <summary>
        /// A new reader each time means the file is read again on every refresh.
        /// </summary>
        private void OnRefresh(object sender, EventArgs args)
        {
            this.PasswordSafeReader = new PasswordSafeReader(this.database);
            this.itemKeyValuePairs = this.PasswordSafeReader.GetEntries();
            this.RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        }


        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.PasswordSafeUuid);
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }
    }
}

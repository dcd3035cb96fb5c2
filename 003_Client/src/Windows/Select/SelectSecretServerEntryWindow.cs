/*
 * Shows the entries read through a SecretServerReader as a folder tree and returns the entry the
 * user picks. OnRefresh fetches all entries through the reader's proxy and caches them.
 * RefreshTree rebuilds the TreeStore from that cache under a root node named after the
 * connection's user, keeping only the entries whose name matches the search text. GetEntryNode
 * turns each entry's slash-separated folder path into nested folder nodes, reusing nodes already
 * created during the same rebuild. A search change rebuilds from the cache without fetching again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

using Gdk;

using Gtk;

using Client.Helpers;

namespace Client.Windows.Select
{
    public class SelectSecretServerEntryWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeSecretServer;
        [Builder.Object] private readonly TreeStore storeSecretServer;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        // Tree column indexes
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        /// <summary>
        /// Column 2 holds the SecretServerEntry on entry rows and null on the root and folder rows.
        /// </summary>
        private const int MODEL_COLUMN_ITEM = 2;

        private readonly CredentialsConnection credentialConnection;
        private readonly SecretServerReader secretServerReader;
        /// <summary>
        /// Result of the last fetch; search rebuilds read from here.
        /// </summary>
        private SecretServerEntry[] entries;
        
        public SelectSecretServerEntryWindow(CredentialsConnection credential, SecretServerReader reader)
            : this(credential, reader, BuilderHelper.CreateBuilder("Windows.Select.SelectSecretServerEntryWindow"))
        {

        }
        
        private SelectSecretServerEntryWindow(CredentialsConnection credential, SecretServerReader reader, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            credentialConnection = credential;
            secretServerReader = reader;

            // Loads the entries when the dialog opens, by clicking the refresh button.
            butRefresh.Click();
        }

#pragma warning restore 649

        public SecretServerEntry SelectedSecretServerEntry
        {
            get
            {
                if (!treeSecretServer.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    return null;
                }

                // The root and folder rows yield null here.
                return model.GetValue(iter, MODEL_COLUMN_ITEM) as SecretServerEntry;
            }
        }

        private void RefreshTree(string currentGroup = null)
        {
            storeSecretServer.Clear();

            // The root is added even when there are no entries, so a rebuild always leaves at
            // least this node.
            TreeIter root = storeSecretServer.AppendValues(credentialConnection.SecretServerUsername, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            if (entries == null || entries.Length == 0)
            {
                return;
            }

            foreach (var entry in entries)
            {
                // The match is a case-insensitive substring test, so an empty search keeps every
                // entry.
                if (entry.SecretName.ToUpper().Contains(txtSearch.Text.ToUpper()))
                {
                    storeSecretServer.AppendValues(GetEntryNode(entry, root), entry.SecretName, ImageResources.RibbonCredentialsSmall.ToPixbuf(), entry);
                }
            }

            treeSecretServer.ExpandAll();
        }

        private TreeIter GetEntryNode(SecretServerEntry entry, TreeIter rootNode)
        {
            // Empty segments are dropped, so "/Servers//Prod/" gives Servers then Prod. An empty
            // FolderName gives no segments, and the entry goes directly under the root.
            Queue<string> directories = new Queue<string>(entry.FolderName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));

            TreeIter lastNode = rootNode;

            foreach (var folderName in directories)
            {
                // A node with no children cannot already hold this folder, so it is created
                // without searching.
                if (!storeSecretServer.IterHasChild(lastNode))
                {
                    lastNode = storeSecretServer.AppendValues(lastNode, folderName, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                }
                else
                {
                    storeSecretServer.IterChildren(out var currentNode, lastNode);

                    bool nodeFound;

                    do
                    {
                        // Names are compared with case-sensitive Equals, so "prod" and "Prod"
                        // become separate folders. The loop checks the current child before
                        // advancing and stops on a match or after the last sibling.
                        nodeFound = (storeSecretServer.GetValue(currentNode, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty).Equals(folderName);
                    } while (!nodeFound && storeSecretServer.IterNext(ref currentNode));

                    if (nodeFound)
                    {
                        lastNode = currentNode;
                    }
                    else
                    {
                        // No sibling had this name, so a new folder node is appended after the
                        // existing children.
                        lastNode = storeSecretServer.AppendValues(lastNode, folderName, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                    }
                }
            }

            // Returns the deepest folder node for the path, or the root when the path has no
            // segments.
            return lastNode;
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            // The fetch replaces the whole cache before the rebuild.
            entries = secretServerReader.Proxy.GetEntries();

            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // Only entry rows carry an object in column 2, so OK stays disabled on the root and on
            // folders.
            butOk.Sensitive = SelectedSecretServerEntry != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating the root or a folder does nothing because OK is disabled there.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }
    }
}

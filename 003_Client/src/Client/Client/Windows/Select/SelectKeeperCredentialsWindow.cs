/*
 * Lets the user pick one Keeper record, showing the records fetched with the given credentials as
 * a folder tree with a search filter. KeeperNode is the in-memory tree: records become leaf nodes,
 * and each backslash-separated segment of a record's Folder becomes a folder node, all under one
 * root. RefreshList fetches the records and selects the preselected one. BuildTree rebuilds the
 * tree from the filtered list and copies it into the tree store, and it runs again on every search
 * change. Picking a row whose Uid matches a record sets KeeperRecordCredentials and closes with
 * Ok.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Windows.Select
{
    public class SelectKeeperCredentialsWindow : BaseModalDialog
    {
        /// <summary>
        /// A folder node and a record node differ only in isFolder and Uid.
        /// </summary>
        private class KeeperNode
        {
            private readonly string name;
            private readonly bool isFolder;
            private readonly List<KeeperNode> children = new List<KeeperNode>();

            public KeeperNode(string name, string uuId)
            {
                this.name = name;
                this.Uid = uuId;
                this.isFolder = false;
            }

            public KeeperNode(string name)
            {
                this.name = name;
                // Folder nodes all carry the Uid "folder" instead of a record's Uid, which is how
                // record lookups by Uid tell them apart.
                this.Uid = "folder";
                this.isFolder = true;
            }

            public KeeperNode[] Children => children.ToArray();

            public int Count => children.Count;

            public Daldevel.Drawing.Image Image => isFolder ? ImageResources.GroupFolderSmall : ImageResources.CredentialKeeperSmall;

            /// <summary>
            /// A folder with no children also counts as a leaf.
            /// </summary>
            public bool Leaf => (children.Count == 0);
            public string Name => name;

            public string Uid { get; private set; }

            /// <summary>
            /// Contains compares references here, so the same node object is never added twice,
            /// while two distinct nodes with the same name can both be added.
            /// </summary>
            public void AddChildren(KeeperNode child)
            {
                if (!children.Contains(child))
                {
                    children.Add(child);
                }
            }

            /// <summary>
            /// Searches by name only, not by full path. It checks this node first. Then, for each
            /// child that has children, it looks among this node's direct children for the name
            /// and, failing that, recurses into that child, returning the first hit.
            /// </summary>
            public KeeperNode CheckForFolder(string name)
            {
                KeeperNode result = null;
                if (this.name == name)
                {
                    return this;
                }

                foreach (var child in children)
                {
                    if (!child.Leaf)
                    {
                        result = Children.FirstOrDefault(f => f.Name == name);
                        if (result != null)
                        {
                            break;
                        }

                        result = child.CheckForFolder(name);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
                return result;
            }
        }
        #region Private Fields

        [Gtk.Builder.Object]
        private Gtk.Button butClear;
        [Gtk.Builder.Object]
        private Gtk.Button butOk;
        [Gtk.Builder.Object]
        private Gtk.Button butCollapseAll;
        [Gtk.Builder.Object]
        private Gtk.Button butExpandAll;
        [Gtk.Builder.Object]
        private Gtk.Entry txtSearch;
        [Gtk.Builder.Object]
        private Gtk.Image imgHeader;
        [Gtk.Builder.Object]
        private Gtk.Label lblHeader;
        [Gtk.Builder.Object]
        private Gtk.TreeView tvCredTree;
        [Gtk.Builder.Object]
        private Gtk.TreeStore tsCredentials;

        private readonly string credentialTarget;
        private readonly string username;
        private readonly string password;
        private readonly string selectedCredID;
        /// <summary>
        /// Row to expand and select after a rebuild: BuildTree sets it to the root row, and
        /// AddChildNodes moves it to the row whose Uid matches selectedCredID.
        /// </summary>
        private Gtk.TreePath selectedCredPath;
        /// <summary>
        /// Null until the first fetch succeeds; it becomes an empty array when the fetch fails.
        /// </summary>
        private KeeperRecord[] credentialsList;
        private string searchString;

        #endregion Private Fields

        #region Public Constructors
        public SelectKeeperCredentialsWindow(string username, string password, string selectedCredID = null)
            : this(username, password, selectedCredID, Helpers.BuilderHelper.CreateBuilder("Windows.Select.SelectKeeperCredentialsWindow")) { }

        private SelectKeeperCredentialsWindow(string username, string password, string selectedCredID, Gtk.Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
            this.selectedCredID = selectedCredID;
            this.username = username;
            this.password = password;

            this.lblHeader.Text = BusinessResources.CredentialResolverConnectionType_KeeperEnterprise;
            RefreshList();
        }

        #endregion Public Constructors

        #region Public Properties
        public KeeperRecord KeeperRecordCredentials { get; set; }
        #endregion Public Properties
        #region Private Methods

        private KeeperRecord[] FilterListBySearchResult()
        {
            // Matching is a case-insensitive substring test on Title; with no search text, a copy
            // of the whole list is returned.
            if (!string.IsNullOrEmpty(SearchString))
            {
                List<KeeperRecord> tempList = new List<KeeperRecord>();
                foreach (var keeperAccount in credentialsList)
                {
                    if (keeperAccount.Title.ToLower().Contains(SearchString.ToLower()))
                    {
                        tempList.Add(keeperAccount);
                    }
                }
                return tempList.ToArray();
            }
            else
            {
                return credentialsList.ToArray();
            }
        }

        #region Callback
        private void SelectAndClose(object sender, EventArgs e)
        {
            // The dialog stays open when the selected row is a folder or the root, because no
            // record matches its Uid.
            if (SelectKeeperRecord())
            {
                Respond((Gtk.ResponseType)Gtk.ResponseType.Ok);
                Hide();
            }
        }

        private void SelectAndClose(object sender, Gtk.RowActivatedArgs e)
        {
            SelectAndClose(sender, EventArgs.Empty);
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            SearchString = this.txtSearch.Text;
        }

        #endregion
        private bool SelectKeeperRecord()
        {
            Gtk.ITreeModel model;
            Gtk.TreeIter selectedIter;
            if (!tvCredTree.Selection.GetSelected(out model, out selectedIter))
            {
                return false;
            }

            // Column 1 of the tree store holds the KeeperNode; column 0 holds only its name.
            var node = (KeeperNode)model.GetValue(selectedIter, 1);
            var record = credentialsList.FirstOrDefault(k => k.Uid == node.Uid);
            if (record == null)
            {
                return false;
            }

            KeeperRecordCredentials = record;
            return true;
        }
        private void RefreshList()
        {
            try
            {
                // A fetch error is only logged at debug level and leaves credentialsList as it
                // was, which on the first call is null and leads to the error branch.
                credentialsList = KeeperManager.GetAccounts(username, password);
            }
            catch (Exception exception)
            {
                Daldevel.RemoteDesktopManager.Managers.LogManager.LogDebug(exception);
            }
            if (credentialsList != null)
            {
                BuildTree();
                // BuildTree has just set selectedCredPath, so this opens the tree down to the
                // preselected record, or to the root when none matched.
                this.tvCredTree.ExpandToPath(selectedCredPath);
                this.tvCredTree.Selection.SelectPath(selectedCredPath);
            }
            else
            {
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(MsgResources.ConnectionFailed);
                // An empty array keeps later searches and lookups off null; the tree stays empty
                // because BuildTree is not run on this path.
                credentialsList = new KeeperRecord[0];
            }
        }

        private void SelectedNodeChanged(object sender, EventArgs args)
        {
            Gtk.ITreeModel model;
            Gtk.TreeIter selectedIter;

            // With no selected row, the OK button keeps its previous state.
            if (tvCredTree.Selection.CountSelectedRows() > 0)
            {
                tvCredTree.Selection.GetSelected(out model, out selectedIter);
                var node = model.GetValue(selectedIter, 1) as KeeperNode;
                var record = credentialsList.FirstOrDefault(k => k.Uid == node?.Uid);
                this.butOk.Sensitive = (record != null);
            }
        }

        private void BuildTree()
        {
            List<KeeperNode> nodeTree = new List<KeeperNode>();
            var searchResults = FilterListBySearchResult();
            // Worked example: record db with Folder "Work\Servers" gives the segments Work and
            // Servers. Going from the last segment up, no Servers node exists, so a new Servers
            // folder gets db. Then no Work node exists, so a new Work folder gets Servers and,
            // being the first segment and new, joins the top level. A second record web in the
            // same folder finds Servers under Work through CheckForFolder and joins it, and
            // AddChildren skips re-adding Servers to Work.
            if (searchResults.Length > 0)
            {
                foreach (var acc in searchResults)
                {
                    if (string.IsNullOrWhiteSpace(acc.Folder))
                    {
                        nodeTree.Add(new KeeperNode(acc.Title, acc.Uid));
                        continue;
                    }

                    KeeperNode node = new KeeperNode(acc.Title, acc.Uid);
                    var pathBits = acc.Folder.Split('\\');
                    for (int i = pathBits.GetUpperBound(0); i >= 0; i--)
                    {
                        bool isNew = false;
                        KeeperNode fNode = null;
                        // Each segment is looked up by name among the top-level nodes and then
                        // anywhere below them, so same-named folders in different places share one
                        // node. With an empty nodeTree the loop body never runs, and a new folder
                        // is made.
                        foreach (var n in nodeTree)
                        {
                            KeeperNode folderNode = null;
                            folderNode = nodeTree.FirstOrDefault(r => r.Name == pathBits[i]);
                            if (folderNode == null)
                            {
                                folderNode = n.CheckForFolder(pathBits[i]);
                            }
                            if (folderNode != null)
                            {
                                fNode = folderNode;
                                break;
                            }

                        }
                        if (fNode == null)
                        {
                            isNew = true;
                            fNode = new KeeperNode(pathBits[i]);
                        }
                        fNode.AddChildren(node);
                        node = fNode;
                        // Only a new outermost folder goes into nodeTree; new inner folders are
                        // reached through the parent they were just added to.
                        if (i == 0 && isNew == true)
                        {
                            nodeTree.Add(node);
                        }
                    }
                }
            }

            // The root wraps every top-level node, so the store always has one top row, even when
            // the search matches nothing.
            KeeperNode rootNode = new KeeperNode(UIResources.lblHome);
            foreach (var node in nodeTree)
            {
                rootNode.AddChildren(node);
            }
            // The store is cleared before refilling; each row puts the name in column 0 and the
            // node in column 1.
            this.tsCredentials.Clear();
            var treeRow = this.tsCredentials.AppendValues(rootNode.Name, rootNode);
            selectedCredPath = this.tsCredentials.GetPath(treeRow);
            AddChildNodes(rootNode.Children, treeRow);
        }
        private void AddChildNodes(KeeperNode[] children, Gtk.TreeIter parentIter)
        {
            foreach (KeeperNode childNode in children)
            {
                var treeIter = this.tsCredentials.AppendValues(parentIter, childNode.Name, childNode);
                // If several rows match, the last one visited in this depth-first walk wins.
                if (selectedCredID == childNode.Uid)
                {
                    selectedCredPath = this.tsCredentials.GetPath(treeIter);
                }
                if (childNode.Children.Length > 0)
                {
                    AddChildNodes(childNode.Children, treeIter);
                }
            }
        }

        public void Cancel(object sender, EventArgs args)
        {
            Respond((Gtk.ResponseType)Gtk.ResponseType.Cancel);
            Hide();
        }

        #endregion Private Methods

        #region Private Properties
        private string SearchString
        {
            get => searchString;
            set
            {
                // Each change rebuilds the whole tree from credentialsList. Unlike in RefreshList,
                // the rebuilt tree is not expanded or selected here.
                searchString = value;
                BuildTree();
            }
        }

        #endregion Private Properties
        private void OnCollapseExpandAll(object sender, EventArgs args)
        {
            // The two buttons are told apart by widget name, and any sender without the expand
            // button's name collapses the tree.
            if (((Gtk.Button)sender).Name == butExpandAll.Name)
            {
                tvCredTree.ExpandAll();
            }
            else
            {
                tvCredTree.CollapseAll();
            }
        }

    }
}

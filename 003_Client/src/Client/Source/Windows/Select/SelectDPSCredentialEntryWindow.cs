/*
 * Shows one repository's credential tree from an RDMS data source and lets the user pick an entry.
 * Refresh fetches the whole tree with GetCredentialTree, and BuildTree converts it into
 * DPSTreeNode objects, either full or filtered by searchString, then loads them into tsCredentials
 * under a single root row. Every search edit refetches and rebuilds. On Ok or row activation,
 * SelectEntrySummary checks the selected entry's connection type and subtype and, only when they
 * are allowed, stores it in SelectedEntry before the dialog answers Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using GLib;
using Pango;
using BaseConnectionTypeDescriptor = Daldevel.RemoteDesktopManager.Business.BaseDescriptor;

namespace Client.Windows.Select
{
    /// <summary>
    /// Window allowing the user to select a credential entry from a repository.
    /// </summary>
    /// <seealso cref="Client.BaseModalDialog" />
    public class SelectDPSCredentialEntryWindow : BaseModalDialog
    {
        #region Widgets

        [Builder.Object] private Button butClear;
        [Builder.Object] private Button butOk;        
        [Builder.Object] private Button butCollapseAll;
        [Builder.Object] private Button butExpandAll;
        [Builder.Object] private Entry txtSearch;
        [Builder.Object] private Gtk.Image imgHeader;
        [Builder.Object] private Label lblHeader;
        [Builder.Object] private TreeView tvCredTree;
        [Builder.Object] private TreeStore tsCredentials;

        #endregion

        #region Fields

        private readonly string credentialTarget;
        private readonly RDMSConnectionDataSource datasource;
        private readonly Guid repositoryID;        
        private readonly string selectedCredentialID;
        private TreePath selectedCredPath;
        private string searchString;
        private EntrySummary entries;

        #endregion

        #region Constructor

        public SelectDPSCredentialEntryWindow(IRDMSConnectionDataSource datasource, Guid repositoryID, string selectedCredentialID = null) : this(datasource, repositoryID, selectedCredentialID, BuilderHelper.CreateBuilder("Windows.Select.SelectDPSCredentialEntryWindow"))
        {
        }

        /// <inheritdoc />
        private SelectDPSCredentialEntryWindow(IRDMSConnectionDataSource datasource, Guid repositoryID,
            string selectedCredentialID,
            Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The interface is cast with as, so a data source of any other class leaves this field
            // null.
            this.datasource = datasource as RDMSConnectionDataSource;
            this.repositoryID = repositoryID;
            // Null becomes an empty string, so the string comparison in AddChildNodes always has a
            // non-null left side.
            this.selectedCredentialID = selectedCredentialID ?? string.Empty;
            lblHeader.Text = BusinessResources.CredentialResolverConnectionType_DPS;
            // The tree is built during construction, so the dialog opens already populated.
            this.Refresh();
        }

        #endregion

        #region Event Methods

        private void SelectAndClose(object sender, EventArgs e)
        {
            if (this.SelectEntrySummary())
            {
                this.Respond(ResponseType.Ok);
                this.Hide();
            }
        }

        private void SelectAndClose(object sender, RowActivatedArgs e)
        {
            SelectAndClose(sender, EventArgs.Empty);
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            searchString = txtSearch.Text;
            // There is no debounce: each search edit fetches the tree again from the data source
            // and rebuilds the store.
            this.Refresh();
        }

        public void Cancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        #endregion
        #region Properties

        public EntrySummary SelectedEntry { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the store and adds the root row, which becomes the selection target.
        /// AddChildNodes then replaces that target with the row matching selectedCredentialID, if
        /// one exists. The tree finally expands its ancestors so the row is visible, and selects
        /// it.
        /// </summary>
        private void BuildTree()
        {
            DPSTreeNode node;
            TreeIter iter = TreeIter.Zero;
            this.tsCredentials.Clear();
            this.selectedCredPath = new TreePath("0");

            if (string.IsNullOrEmpty(searchString))
            {
                node = new DPSTreeNode(entries);
                iter = this.tsCredentials.AppendValues(node.Name, node);
            }
            else
            {
                // The filtering constructor prunes descendants, but the root node itself is always
                // shown.
                node = new DPSTreeNode(entries, searchString);
                iter = this.tsCredentials.AppendValues(node.Name, node);
            }

            this.selectedCredPath = tsCredentials.GetPath(iter);
            
            AddChildNodes(node.Children, iter);
            tvCredTree.ExpandToPath(this.selectedCredPath);
            tvCredTree.Selection.SelectPath(this.selectedCredPath);
        }

        /// <summary>
        /// Depth-first and recursive, so a matching entry at any depth is found; if several match,
        /// the last one appended wins.
        /// </summary>
        private void AddChildNodes(DPSTreeNode[] children, TreeIter parentIter)
        {
            foreach (var item in children)
            {
                var iter = this.tsCredentials.AppendValues(parentIter, item.Name, item);
                if (this.selectedCredentialID == item.Entry.Id.ToString())
                {
                    this.selectedCredPath = tsCredentials.GetPath(iter);
                }

                if (item.Children.Length > 0)
                {
                    this.AddChildNodes(item.Children, iter);
                }
            }
        }

        private void OnCollapseExpandAll(object sender, EventArgs args)
        {
            if (((Widget) sender).Name == butExpandAll.Name)
            {
                tvCredTree.ExpandAll();
            }
            else
            {
                tvCredTree.CollapseAll();
            }
        }

        private void Refresh()
        {
            this.entries = this.datasource.GetCredentialTree(this.repositoryID);
            this.BuildTree();
        }

        private void SelectedNodeChanged(object sender, EventArgs args)
        {
            // With no row selected the Ok button is disabled.
            if (tvCredTree.Selection.CountSelectedRows() > 0)
            {
                if (!tvCredTree.Selection.GetSelected(out ITreeModel model, out var iter)) return;

                var node = model.GetValue(iter, 1) as DPSTreeNode;
                butOk.Sensitive = (node == null) || (node.Entry.ConnectionType != ConnectionType.GroupCredentialResolver) || (node.Entry.ConnectionType != ConnectionType.DataEntry);
            }
            else
            {
                butOk.Sensitive = false;
            }
        }

        /// <summary>
        /// Succeeds only when the selected row holds a DPSTreeNode whose entry is a
        /// CredentialResolver or a DataEntry. A blank MasterSubType accepts either. Otherwise a
        /// resolver must parse to DaldevelPasswordServer, and any other resolver subtype shows a
        /// warning. A data entry must parse to CredentialEntry or Credential and is rejected
        /// silently if not. For example, a DataEntry with "Credential" is accepted, while a
        /// GroupCredentialResolver entry is rejected with no message.
        /// </summary>
        private bool SelectEntrySummary()
        {
            if (tvCredTree.Selection.CountSelectedRows() < 1) return false;

            if (!tvCredTree.Selection.GetSelected(out ITreeModel model, out var iter)) return false;

            var entrySummary = (model.GetValue(iter, 1) as DPSTreeNode)?.Entry;
            if (entrySummary == null) return false;
            

            var flag = false;
            if (entrySummary.ConnectionType == ConnectionType.CredentialResolver ||
                entrySummary.ConnectionType == ConnectionType.DataEntry)
            {
                if (string.IsNullOrWhiteSpace(entrySummary.MasterSubType)) flag = true;
                else
                {
                    switch (entrySummary.ConnectionType)
                    {
                        case ConnectionType.CredentialResolver:
                            if (Enum.TryParse(entrySummary.MasterSubType,
                                out CredentialResolverConnectionType resolver))
                            {
                                flag = resolver == CredentialResolverConnectionType.DaldevelPasswordServer;
                            }

                            if (!flag)
                                UIService.ShowWarningMessage(
                                    MsgResources.ThisCredentialTypeIsNotSupported,
                                    false);
                            break;
                        case ConnectionType.DataEntry:
                            if (Enum.TryParse(entrySummary.MasterSubType, out DataEntryConnectionType dataEntry))
                            {
                                flag = dataEntry == DataEntryConnectionType.CredentialEntry ||
                                       dataEntry == DataEntryConnectionType.Credential;
                            }

                            break;
                    }
                }
            }
            if (!flag) return false;

            this.SelectedEntry = entrySummary;
            return true;
        }

        #endregion

        /// <summary>
        /// Tree node wrapping an EntrySummary; its constructors build the child nodes recursively
        /// and resolve the image once.
        /// </summary>
        private class DPSTreeNode
        {
            private readonly Daldevel.Drawing.Image image;
            private readonly List<DPSTreeNode> children = new List<DPSTreeNode>();

            public DPSTreeNode(EntrySummary entry)
            {
                this.Entry = entry;
                this.image = this.GetImage();

                foreach (var item in entry.Children)
                {
                    children.Add(new DPSTreeNode(item));
                }
            }

            /// <summary>
            /// Keeps child groups, plus any child whose name contains the filter ignoring case, and
            /// recurses with the same filter; then removes group children left with no children.
            /// With filter "sql", group Prod holding "sql-admin" and "web" keeps only sql-admin,
            /// while group Test holding only "web" is removed.
            /// </summary>
            public DPSTreeNode(EntrySummary entry, string filter)
            {
                this.Entry = entry;
                this.image = this.GetImage();

                foreach (var item in entry.Children)
                {
                    if (item.ConnectionType == ConnectionType.GroupCredentialResolver ||
                        item.Name.ToLower().Contains(filter.ToLower()))
                    {
                        children.Add(new DPSTreeNode(item, filter));
                    }
                }

                // Children returns a new array, so removing from the children list inside this
                // loop does not disturb the enumeration.
                foreach (var item in this.Children)
                {
                    if (item.Entry.ConnectionType == ConnectionType.GroupCredentialResolver &&
                        item.Leaf)
                    {
                        children.Remove(item);
                    }
                }
            }

            public DPSTreeNode[] Children => children.ToArray();

            public int Count => children.Count;

            public EntrySummary Entry { get; }

            public Daldevel.Drawing.Image Image => this.image;

            public bool Leaf => this.children.Count == 0;

            public string Name => this.Entry.Name;

            /// <summary>
            /// Each typed branch parses MasterSubType, and a failed parse leaves the enum's default
            /// value. When the parsed name equals ConnectionSubType, an empty subtype is passed;
            /// otherwise ConnectionSubType is passed. Without a match it falls back to a lookup by
            /// the raw type and subtype, and a null descriptor gives a null image.
            /// </summary>
            private Daldevel.Drawing.Image GetImage()
            {
                BaseConnectionTypeDescriptor descriptor = null;
                switch (this.Entry.ConnectionType)
                {
                    case ConnectionType.CredentialResolver:
                        Enum.TryParse(this.Entry.MasterSubType, out CredentialResolverConnectionType type);

                        if (type.ToString() == this.Entry.ConnectionSubType)
                        {
                            descriptor = CredentialTypeManager.Find(type, string.Empty);
                        }
                        else
                        {
                            descriptor = CredentialTypeManager.Find(type, this.Entry.ConnectionSubType);
                        }

                        break;
                    case ConnectionType.GroupCredentialResolver:
                        Enum.TryParse(this.Entry.MasterSubType, out GroupConnectionType groupType);
                        if (groupType.ToString() == this.Entry.ConnectionSubType)
                        {
                            descriptor = GroupConnectionTypeManager.Find(groupType, string.Empty);
                        }
                        else
                        {
                            descriptor = GroupConnectionTypeManager.Find(groupType, this.Entry.ConnectionSubType);
                        }

                        break;
                    case ConnectionType.DataEntry:
                        Enum.TryParse(this.Entry.MasterSubType, out DataEntryConnectionType dataEntryType);
                        descriptor = DataEntryConnectionTypeManager.Find(dataEntryType, dataEntryType.ToString() == this.Entry.ConnectionSubType ? string.Empty : this.Entry.ConnectionSubType);
                        break;
                }

                if (descriptor == null)
                {
                    descriptor =
                        ConnectionTypeManager.Find(this.Entry.ConnectionType, this.Entry.ConnectionSubType);
                }

                return descriptor?.DefaultLargeImage;
            }
        }
    }
}

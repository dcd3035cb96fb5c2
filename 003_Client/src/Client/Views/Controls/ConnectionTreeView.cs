/*
 * Displays connections, groups and custom folders in a GTK tree view. Its model is a
 * TreeModelFilter over a five-column TreeStore (image, name text, tag object, visibility flag,
 * editable flag), and the filter hides rows whose visibility flag is false. The loaders clear the
 * store, add a root row, build group rows from backslash-separated paths cached in groupNodes, and
 * append connection rows: LoadConnectionList handles ordinary and private-vault lists, and
 * LoadConnectionListInCustomFolders handles folder layouts. ApplyFilter then recomputes visibility
 * and restores the selection. Selection properties read the tag column of selected filter rows: a
 * Connection tag is an entry, a StringTag is a group path, and the IntTag on the root marks the
 * session root. Mouse, keyboard, inline-rename and drag-and-drop handlers turn user actions into
 * callbacks, renames, moves and a refresh.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.DataProtocols;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using GroupConnectionService = Daldevel.RemoteDesktopManager.Kernel.GroupConnectionService;
using PrivateConnectionService = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using GLib;
using Gtk;
using TreeViewSl.UI.Utility;
using DragContext = Gdk.DragContext;
using Keym = Gdk.Key;
using Managers = Daldevel.RemoteDesktopManager.Managers;
using Widget = Gtk.Widget;

namespace Client.Views.Controls
{
    public partial class ConnectionTreeView : TreeView, IConnectionSource, ITreeConnectionSource
    {
        /// <summary>
        /// CONN_TREE_COLUMN_IMAGE also serves as the view-column index passed to GetColumn, and
        /// CONN_TREE_COLUMN_NAME also indexes the name cell renderer inside that single view
        /// column.
        /// </summary>
        private const int CONN_TREE_COLUMN_IMAGE = 0;
        private const int CONN_TREE_COLUMN_NAME = 1;
        private const int CONN_TREE_COLUMN_VALUE = 2;
        private const int CONN_TREE_COLUMN_VISIBLE = 3;
        private const int CONN_TREE_COLUMN_EDITABLE = 4;
        /// <summary>
        /// CONN_TREE_COLUMN_TAG shares index 2 with CONN_TREE_COLUMN_VALUE, so both refer to the
        /// GLib.Value column that holds each row's tag object (Connection, StringTag, IntTag or
        /// custom folder).
        /// </summary>
        public const int CONN_TREE_COLUMN_TAG = 2;
        /// <summary>
        /// Stored in an IntTag on the session root row. The click and activation handlers check it
        /// so the root expands and collapses like a group instead of raising the double-click
        /// callback.
        /// </summary>
        public const int SESSION_ROOT_TAG = 0;

        #region Fields

        /// <summary>
        /// Set by BeginRename and read by OnEditingDone. For a group, OnEditingDone replaces it
        /// after the refresh with the group connection found under the new path.
        /// </summary>
        private Connection connectionToRename;
        /// <summary>
        /// Written on every key press in the inline editor. OnEditingDone discards the typed name
        /// when it is true and resets it afterwards.
        /// </summary>
        private bool escapePressed;
        /// <summary>
        /// Keeps LoadConnectionList from calling SaveState on its first run, before the tree has
        /// any expansion state worth saving.
        /// </summary>
        private bool firstLoadDone = false;
        private GroupInfoEntity[] groupInfos;
        /// <summary>
        /// Guards EnableDragDrop so the drag handlers are attached only once. OnDragDrop also
        /// returns early while it is false.
        /// </summary>
        private bool canDragDrop;
        /// <summary>
        /// Computed in OnDragBegin from the selection, options, security and policy, then checked
        /// when the drop arrives.
        /// </summary>
        private bool dragCancelled;
        /// <summary>
        /// True between a plain left press on an already-selected row within a multi-selection and
        /// the matching release. While it is true, the selection function rejects changes so the
        /// whole selection can still be dragged.
        /// </summary>
        private bool isClickWaiting = false;
        /// <summary>
        /// Set when RowActivated fires, so the double-click press that follows does not raise
        /// OnDoubleClick a second time. Cleared by the next key release or by that press.
        /// </summary>
        private bool reachActivateHandler = false;
        /// <summary>
        /// Used only when UseOptionFilter is false. It is then matched case-insensitively as a
        /// substring of each connection name.
        /// </summary>
        public string CustomFilterString { get; set; } = string.Empty;
        public bool UseOptionFilter { get; set; } = true;
        public ConnectionViewMode Mode { get; set; }
        /// <summary>
        /// Maps a parent row iter (see GetGroupsDictionary) to a dictionary from full backslash
        /// group path to the group's row. It must be cleared whenever the store is cleared, because
        /// the stored iters become invalid.
        /// </summary>
        private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();
        /// <summary>
        /// Makes the default view mode reload even when ConnectionService.RefreshConnections
        /// reports no change. It starts true so the first RefreshView always builds the tree, and
        /// it is reset to false after use.
        /// </summary>
        private bool forceRefreshConnectionView = true;

        public ConnectionTreeView(IntPtr raw) : base(raw)
        {
            // The store's column types must stay in the order of the column constants: Pixbuf
            // image, string name, GLib.Value tag, bool visible, bool editable. The filter is
            // created with no virtual root.
            var tree = new TreeModelFilter(new TreeStore(typeof(Pixbuf), typeof(string), typeof(GLib.Value), typeof(bool), typeof(bool)), null);
            Model = tree;

            ButtonPressEvent += OnButtonPressed;
            ButtonReleaseEvent += OnButtonReleased;
            KeyReleaseEvent += OnKeyReleased;
            RowActivated += OnRowActivated;
            Selection.Changed += OnTreeSelectionChanged;
            // The keyboard context-menu request raises the same OnRightClick callback as a
            // right-button release.
            PopupMenu += (o, args) => { OnRightClick?.Invoke(this); };

            // The first view column holds both the image and the name renderers. The name renderer
            // is Cells[1]; its "editable" attribute is bound to store column 4, so only rows that
            // BeginRename flags can enter edit mode.
            var col = GetColumn(CONN_TREE_COLUMN_IMAGE);
            col.Cells[CONN_TREE_COLUMN_NAME].EditingStarted += OnEditStarted;
            col.AddAttribute(col.Cells[CONN_TREE_COLUMN_NAME], "editable", CONN_TREE_COLUMN_EDITABLE);
            // The helper receives this view and is used to save and restore expansion and
            // selection state around reloads.
            ConnectionTreeStateHelper = new ConnectionTreeStateHelper(this);

            if (Model is TreeModelFilter treeModel)
            {
                // Rows whose column 3 value is false are hidden by the filter; ApplyFilter is the
                // code that writes that column for every row.
                treeModel.VisibleColumn = CONN_TREE_COLUMN_VISIBLE;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the first element of CurrentConnections, or null when it is empty. When a group
        /// row is selected first, this is the first connection found beneath it rather than the
        /// group itself.
        /// </summary>
        public Connection CurrentConnection
        {
            get
            {
                var cons = this.CurrentConnections;
                if (cons.Length == 0)
                    return null;
                return cons[0];
            }
        }

        public CustomFolderManager CustomFolderManager { get; set; }

        /// <summary>
        /// Each selected row contributes in one of two ways. A Connection tag is added unless it is
        /// already present or is of Group type. Any other row (a group path, or the root)
        /// contributes every connection beneath it via GetGroupConnections, without the group entry
        /// itself. Duplicates are dropped by reference equality. Example: selecting group "A"
        /// (holding c1 and c2) together with c1 yields [c1, c2].
        /// </summary>
        public Connection[] CurrentConnections
        {
            get
            {
                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection))
                    return new Connection[0];

                List<Connection> myCons = new List<Connection>();

                foreach (var treeNode in selection)
                {
                    // Selected paths are in filter coordinates, so Model (the filter) resolves
                    // them; any path that no longer resolves is skipped.
                    if (!this.Model.GetIter(out var iter, treeNode))
                        continue;

                    Connection connection = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
                    if (connection == null)
                    {
                        Connection[] grpCons = this.GetGroupConnections(this.Model, iter, false);
                        // When the list is still empty, the group's connections are added without
                        // the duplicate scan.
                        if (myCons.Count == 0)
                            myCons.AddRange(grpCons);
                        else
                        {
                            foreach (var conn in grpCons)
                                if (!myCons.Exists(c => c == conn))
                                    myCons.Add(conn);
                        }
                    }
                    else if (!myCons.Exists(c => c == connection) && connection.ConnectionType != ConnectionType.Group)
                        myCons.Add(connection);
                }

                return myCons.ToArray();
            }
        }

        /// <summary>
        /// False when the legacy-favorites option is on, or when favorites follow the filter and a
        /// global filter text is set; true otherwise.
        /// </summary>
        public bool UseCustomFolders
        {
            get
            {
                if ((Managers.OptionManager.Options.FavoriteApplyFilter && !string.IsNullOrEmpty(Managers.FilterManager.Filter)) || Managers.OptionManager.Options.UseLegacyFavorites)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Returns nothing when the root row is selected. A group row contributes only the first
        /// element of GetGroupConnections with includeConnectionGroup set, which is the group
        /// connection itself (found or virtual), so a folder appears as one item instead of its
        /// contents.
        /// </summary>
        public Connection[] CurrentConnectionsOrFolders
        {
            get
            {
                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection) || this.IsConnectionRootSelected)
                    return new Connection[0];

                List<Connection> myCons = new List<Connection>();

                foreach (var treeNode in selection)
                {
                    if (!this.Model.GetIter(out var iter, treeNode))
                        continue;

                    Connection connection = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
                    if (connection == null)
                    {
                        Connection[] grpCons = this.GetGroupConnections(this.Model, iter, true);
                        if (grpCons.Length != 0)
                            myCons.Add(grpCons[0]);
                    }
                    else if (!myCons.Exists(c => c == connection) && connection.ConnectionType != ConnectionType.Group)
                        myCons.Add(connection);
                }

                return myCons.ToArray();
            }
        }

        /// <summary>
        /// Like CurrentConnections, except that group rows also add their group connection ahead of
        /// their contents, and Group-type connection tags are not excluded.
        /// </summary>
        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection))
                    return new Connection[0];

                List<Connection> myCons = new List<Connection>();

                foreach (var treeNode in selection)
                {
                    if (!this.Model.GetIter(out var iter, treeNode))
                        continue;

                    Connection connection = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
                    if (connection == null)
                    {
                        var grpCons = this.GetGroupConnections(this.Model, iter, true);
                        if (myCons.Count == 0)
                            myCons.AddRange(grpCons);
                        else
                        {
                            foreach (var conn in grpCons)
                                if (!myCons.Exists(c => c == conn))
                                    myCons.Add(conn);
                        }
                    }
                    else if (!myCons.Exists(c => c == connection))
                        myCons.Add(connection);
                }

                return myCons.ToArray();
            }
        }

        public Connection CurrentConnectionWithGroup
        {
            get
            {
                // Each read of CurrentConnectionsWithGroups walks the selection again, so the
                // getter evaluates it twice.
                if (this.CurrentConnectionsWithGroups.Length == 0)
                    return null;
                return this.CurrentConnectionsWithGroups[0];
            }
        }

        /// <summary>
        /// Returns the first item including groups only when this view is the main form's tree
        /// source and group details are shown; otherwise it returns CurrentConnection.
        /// </summary>
        public Connection CurrentFocusedConnection
        {
            get
            {
                if (ArrayUtils.IsNullOrEmpty(this.CurrentConnectionsWithGroups))
                    return null;

                if (ReferenceEquals(UIService.FrmMain.TreeSource, this) && UIService.IsShowGroupDetails)
                    return this.CurrentConnectionsWithGroups[0];

                return this.CurrentConnection;
            }
        }

        /// <summary>
        /// Returns an empty string for the root and the StringTag value (full group path) for a
        /// group row. Otherwise it returns the GroupMain of the current connection, or null when
        /// nothing is selected.
        /// </summary>
        public string CurrentGroup
        {
            get
            {
                if (this.IsConnectionRootSelected)
                    return string.Empty;

                if (this.IsGroupSelected)
                {
                    var selection = this.Selection.GetSelectedRows();
                    if (ExtensionUtils.IsEmpty(selection))
                        return null;

                    if (this.Model.GetIter(out var iter, selection[0]))
                    {
                        object o = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                        return (o as StringTag)?.Value;
                    }
                }

                return CurrentConnection?.GroupMain;
            }
        }

        /// <summary>
        /// Returns null unless a group row is selected. An empty group name, or a path with no
        /// stored group entry, yields a virtual group connection: obtained from ConnectionManager
        /// outside local view mode, or newly created by ConnectionService in local mode.
        /// </summary>
        public Connection CurrentGroupConnection
        {
            get
            {
                if (!this.IsGroupSelected)
                    return null;

                string group = CurrentGroup;
                if (string.IsNullOrEmpty(group))
                {
                    if (UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.Local)
                        return ConnectionManager.GetVirtualGroupConnection(group);

                    return ConnectionService.CreateVirtualGroupConnection(group);
                }

                Connection con = this.FindConnectionGroup(group, true);
                if (con != null)
                    return con;

                if (UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.Local)
                    return ConnectionManager.GetVirtualGroupConnection(group);

                return ConnectionService.CreateVirtualGroupConnection(group);
            }
        }

        /// <summary>
        /// Differs from CurrentConnections in two ways: group rows map to their single group
        /// connection via ConnectionManager.FindConnectionGroup, and root rows with an IntTag
        /// contribute nothing. Group lookups are added without the duplicate check applied to
        /// connection rows.
        /// </summary>
        public Connection[] CurrentSelection
        {
            get
            {
                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection))
                    return new Connection[0];

                List<Connection> myCons = new List<Connection>();

                foreach (var treeNode in selection)
                {
                    if (!this.Model.GetIter(out var iter, treeNode))
                        continue;

                    Connection connection = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
                    if (connection == null)
                    {
                        string groupName = (this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG) as StringTag)?.Value;
                        if (!string.IsNullOrEmpty(groupName))
                        {
                            connection = ConnectionManager.FindConnectionGroup(groupName, false);
                            myCons.Add(connection);
                        }
                    }
                    else if (!myCons.Exists(c => c == connection))
                        myCons.Add(connection);
                }

                return myCons.ToArray();
            }
        }

        public bool IsConnectionRootSelected
        {
            get
            {
                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection))
                    return false;

                // The root is recognised by comparing the first selected filter iter with the
                // first top-level row of the filter.
                var isRoot = this.Model.GetIter(out var iter, selection[0]) && iter.Equals(FirstVisibleItem);

                return isRoot;
            }
        }

        public bool IsFavorites
        {
            get
            {
                if (!this.UseOptionFilter)
                    return false;

                return Managers.OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter;
            }
        }

        public bool IsFiltered
        {
            get
            {
                if (!this.UseOptionFilter)
                {
                    return !string.IsNullOrEmpty(this.CustomFilterString);
                }

                // With the option filter active, the favorites-only option counts as filtered even
                // when the filter text is empty.
                if (this.IsFavorites)
                    return true;

                return !string.IsNullOrEmpty(FilterManager.Filter);
            }
        }

        /// <summary>
        /// Always false in Favorites mode, even though custom folder rows exist there. Only the
        /// first selected row is examined, and any StringTag tag counts, including the status
        /// message rows created by AddNode.
        /// </summary>
        public bool IsGroupSelected
        {
            get
            {
                if (ViewMode == ConnectionViewMode.Favorites)
                    return false;

                var selection = this.Selection.GetSelectedRows();
                if (ExtensionUtils.IsEmpty(selection))
                    return false;

                if (this.Model.GetIter(out var iter, selection[0]))
                {
                    object o = this.Model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    return o is StringTag;
                }

                return false;
            }
        }

        public ConnectionRootType RootType { get; }

        public Action<IConnectionSource> OnDoubleClick { get; set; }

        public Action<IConnectionSource> OnRightClick { get; set; }

        public Action<IConnectionSource> OnSelectionChange { get; set; }

        public bool IgnoreSubConnection { get; set; }

        /// <summary>
        /// Writes go to the underlying store with store iters, while reads from selection and paths
        /// go through the filter; iters from one must be converted before use on the other.
        /// </summary>
        private TreeStore ConnectionStore => (this.Model as TreeModelFilter)?.ChildModel as TreeStore;
        private TreeModelFilter ConnectionModelFilter => this.Model as TreeModelFilter;
        private ConnectionTreeStateHelper ConnectionTreeStateHelper { get; }
        private TreeIter SessionsRoot { get; set; }
        /// <summary>
        /// The first top-level row visible through the filter, which after a load is the root or
        /// status row, or TreeIter.Zero when the filter shows nothing.
        /// </summary>
        private TreeIter FirstVisibleItem
        {
            get 
            {
                if (!this.ConnectionModelFilter.GetIterFirst(out var it))
                    return TreeIter.Zero;

                return it;
            } 
        }
        /// <summary>
        /// Reads the Shift state from the default keymap rather than from the current event.
        /// </summary>
        private bool ShiftPressed => (Keymap.Default.ModifierState & (uint)ModifierType.ShiftMask) != 0;

        public ConnectionViewMode ViewMode { get; set; }
        
        /// <summary>
        /// Recomputes column 3 for every store row, refilters, expands, and then restores as much
        /// of the previous selection as is still visible. Group rows are evaluated through their
        /// group connection, and rows with neither tag pass null to Include.
        /// </summary>
        public void ApplyFilter(string filterText)
        {
            var store = ConnectionStore;

            // The selection is captured first because refiltering can drop hidden rows from it.
            var currentConnections = this.CurrentSelection;

            Connection firstConnectionFound = null;
            List<Connection> visibleConnections = new List<Connection>();

            if (string.IsNullOrEmpty(filterText))
            {
                // With no filter text, each row's visibility is simply Include(connection), and
                // parents are not forced visible.
                store?.Foreach((model, path, iter) =>
                {
                    var item = model.GetValue(iter, CONN_TREE_COLUMN_TAG);

                    var connection = item is Connection c ? c
                           : item is StringTag o ? this.FindConnectionGroup(o.Value, false)
                           : null;

                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, Include(connection));
                    // In this branch every row's connection is recorded, whether Include passed or
                    // not, so any previously selected connection qualifies for reselection.
                    visibleConnections.Add(connection);
                    return false;
                });
            }
            else
            {
                store?.Foreach((model, path, iter) =>
                {
                    var item = model.GetValue(iter, CONN_TREE_COLUMN_TAG);

                    var connection = item is Connection c ? c
                           : item is StringTag o ? this.FindConnectionGroup(o.Value, false)
                           : null;

                    bool visible;
                    // While a filter text is active, sub-connections stay hidden unless the option
                    // to include them in filter results is on.
                    if (connection != null && connection.IsChild && !Managers.OptionManager.Options.IncludeSubConnectionsInFilter)
                    {
                        visible = false;
                    }
                    else
                    {
                        visible = Include(connection);
                    }

                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, visible);

                    if (visible)
                    {
                        if (firstConnectionFound == null)
                        {
                            firstConnectionFound = connection;
                        }

                        visibleConnections.Add(connection);

                        // Each ancestor of a visible row is made visible too, so a match is never
                        // hidden under a hidden group. Example: a match inside "A\B" marks B, A
                        // and the root visible. The reassignment only changes the lambda's local
                        // iter.
                        while (model.IterParent(out var parentIter, iter))
                        {
                            model.SetValue(parentIter, CONN_TREE_COLUMN_VISIBLE, true);
                            iter = parentIter;
                        }
                    }

                    return false;
                });
            }

            // The root row is always kept visible, and its label is recomputed so the filtered and
            // favorites-only suffixes from GetRootText track the current state.
            store.SetValue(this.SessionsRoot, CONN_TREE_COLUMN_VISIBLE, true);
            store.SetValue(this.SessionsRoot, CONN_TREE_COLUMN_NAME, this.GetRootText());
            (Model as TreeModelFilter)?.Refilter();

            // A filtered tree is fully expanded so that deeply nested matches are shown; otherwise
            // only the root is expanded, without changing the selection.
            if (this.IsFiltered)
            {
                this.ExpandAll();
            }
            else
            {
                this.ExpandRoot(false);
            }

            // Keeps only those previously selected connections that are still visible and
            // reselects them, including group rows.
            var filteredConnections = new List<Connection>();
            foreach (var curConn in currentConnections)
            {
                if (visibleConnections.Contains(curConn))
                {
                    filteredConnections.Add(curConn);
                }
            }

            if (!filteredConnections.IsEmpty())
            {
                this.SelectConnections(filteredConnections.ToArray(), true);
            }

            // Fallback when nothing ended up selected: the first row if nothing is visible,
            // otherwise the first match, otherwise the root via ExpandRoot(true). The empty-filter
            // branch never sets firstConnectionFound, so there it always ends on the root.
            if (this.Selection.CountSelectedRows() < 1)
            {
                if (visibleConnections.IsEmpty())
                {
                    this.Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                }
                else if (firstConnectionFound != null)
                {
                    this.SelectConnection(firstConnectionFound);
                }
                else
                {
                    this.ExpandRoot(true);
                }
            }
        }

        public void ScrollToSelectedConnection()
        {
            var selection = this.Selection.GetSelectedRows();
            if (selection.Length == 0)
                return;

            // useAlign true with zero alignments puts the first selected row at the top-left of
            // the visible area.
            this.ScrollToCell(selection[0], null, true, 0.0f, 0.0f);
        }

        /// <summary>
        /// Starts inline editing of the first entry in CurrentSelection. If EnableEdit refuses, it
        /// stops silently; if CanEdit refuses, it shows the access-denied dialog and stops.
        /// Otherwise the row's editable flag is set in the store (the filter iter is converted to a
        /// store iter) and the name cell is activated. OnEditingDone clears the flag again.
        /// </summary>
        public void BeginRename()
        {
            connectionToRename = this.CurrentSelection.FirstOrDefault();

            if (connectionToRename == null)
                return;

            if (!SecurityManager.EnableEdit(connectionToRename))
                return;

            CanSaveResult canSave = SecurityManager.CanEdit(connectionToRename);
            if (!canSave.Result)
            {
                UIService.ShowAccessDenied(canSave);
                return;
            }

            TreePath path = this.Selection.GetSelectedRows()[0];
            this.ConnectionModelFilter.GetIter(out var iter, path);

            var col = this.GetColumn(CONN_TREE_COLUMN_IMAGE);
            ConnectionStore.SetValue(ConnectionModelFilter.ConvertIterToChildIter(iter), CONN_TREE_COLUMN_EDITABLE, true);
            col.Area.ActivateCell(this, col.Cells[CONN_TREE_COLUMN_NAME], null, this.GetCellArea(ConnectionModelFilter.GetPath(iter), col), CellRendererState.Selected);
        }

        public void CollapseAll()
        {
            base.CollapseAll();
            // The root is re-expanded after collapsing so its top-level groups remain visible.
            this.ExpandRoot();
        }

        public void EnableDragDrop()
        {
            if (this.canDragDrop)
                return;

            this.canDragDrop = true;
            this.DragBegin += this.OnDragBegin;
            this.DragDrop += this.OnDragDrop; 
            this.ConnectionTreeStateHelper.EnableDragDrop();
        }

        /// <summary>
        /// Returns the filter iter of the first row whose connection has both the given ID and the
        /// given GroupMain, searching each top-level row's subtree depth-first. It returns
        /// TreeIter.Zero when the tree is empty or the first top-level row has no children.
        /// </summary>
        public TreeIter FindItem(Guid connectionId, string groupName, bool includeGroups = false)
        {
            if (!this.ConnectionModelFilter.GetIterFirst(out var iter))
            {
                return TreeIter.Zero;
            }
            if (ConnectionModelFilter.IterNChildren(iter) == 0)
            {
                return TreeIter.Zero;
            }
            do
            {
                var node = FindNode(iter, connectionId, groupName, includeGroups);
                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            } while (ConnectionModelFilter.IterNext(ref iter));

            return TreeIter.Zero;
        }

        public void NotifyCurrentConnectionListChanged()
        {
        }

        /// <summary>
        /// checkOnline is not used; the reload depends only on ViewMode.
        /// </summary>
        public void RefreshView(bool checkOnline)
        {
            this.LoadConnections();
        }

        /// <summary>
        /// The sequence is: save state, clear, add the root or a status row, create group rows, add
        /// connection rows, apply the filter, restore expansion, then restore selection. A custom
        /// folder manager diverts to the folder loader, which skips the filter and state restore.
        /// </summary>
        public void LoadConnectionList(Connection[] connections, bool saveState = true)
        {
            // The selection is captured before the store is cleared, because clearing invalidates
            // every row.
            var currentSelection = this.CurrentSelection;
            var currentConnection = this.CurrentConnection;

            // Tree state is saved before clearing, but not on the first load and not when the
            // caller passes saveState false.
            if (this.firstLoadDone && saveState)
            {
                this.ConnectionTreeStateHelper.SaveState();
            }

            this.ClearConnectionTree();

            if (this.CustomFolderManager != null)
            {
                this.LoadConnectionListInCustomFolders(connections);
                return;
            }

            // Because && binds tighter than ||, this shows the license message when registration
            // is not ready, or when an enterprise data source is used without the enterprise
            // edition. Each status case adds one top-level message row and selects it.
            if (!RegistrationManager.IsReady || DataSourceManager.DataSource.IsEnterpriseDataSource && !RegistrationManager.IsEnterpriseEdition)
            {
                SessionsRoot = AddNode(UIResources.lblNoEnterpriseLicenseFound);

                this.Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            } 

            if (!ConnectionManager.IsReady && !OfflineManager.IsOffline)
            {
                SessionsRoot = AddNode(RepositoryManager.IsLocked ? UIResources.lblLocked : UIResources.lblNotConnected);

                this.Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            }

            if (OfflineManager.IsOffline && RepositoryManager.IsLocked)
            {
                SessionsRoot = AddNode(UIResources.lblLocked);

                this.Selection.SelectPath(ConnectionModelFilter.GetPath(FirstVisibleItem));
                return;
            }

            // AddNode tags the row with a StringTag, which is then replaced by an IntTag so click
            // handlers and group checks can tell the root from a group.
            SessionsRoot = AddNode(GetRootText());
            ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_TAG, new IntTag(SESSION_ROOT_TAG));

            if (connections.Length == 0)
            {
                this.ExpandRoot(true);
                return;
            }

            // When unfiltered, a row is created for every group up front, including empty ones;
            // when filtered, only groups reached by loaded connections appear.
            if (!IsFiltered)
            {
                foreach (Connection group in GroupConnectionService.GetConnectionGroupList(
                             connections, false, true))
                {
                    // Indexer entry and folder types are placed under the root without a group
                    // connection. Other groups pass their connection through AsGroup so the row
                    // gets the group's icon and formatted label.
                    switch (group.ConnectionType)
                    {
                        case ConnectionType.IndexerEntry:
                            CreateGroup(SessionsRoot, group.GroupMain, null);
                            break;
                        case ConnectionType.IndexerFolders:
                            CreateGroup(SessionsRoot, group.GroupMain, null);
                            break;
                        default:
                            var grp = GetGroupRoot(group);
                            CreateGroup(grp, group.GroupMain, this.AsGroup(group));
                            break;
                    }
                }
            }

            if (Managers.OptionManager.Options.ShowTreeViewGroupLast)
            {
                // Array.Reverse works in place, so the caller's array is reversed as well.
                Array.Reverse(connections);
            }

            foreach (var connection in connections)
            {
                switch (connection.ConnectionType)
                {
                    case ConnectionType.IndexerEntry:
                        LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, connection);
                        continue;
                    case ConnectionType.IndexerFolders:
                        LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, connection);
                        continue;
                }

                LogManager.LogDebug(connection.ConnectionType == ConnectionType.Group ? string.Format("Loading Group {0} [{1}]", connection.Name, connection.ID) : string.Format("Loading Connection {0} [{1}]", connection.Name, connection.ID));
                var grp = GetGroupRoot(connection);
                this.LoadConnectionInTreeNode(grp, TreeIter.Zero, connection);
            }

            // An empty string still evaluates Include for every row, so visibility is recomputed
            // on every load.
            this.ApplyFilter(this.IsFiltered ? FilterManager.LastAppliedFilter : string.Empty);

            // Expansion state is restored except in Favorites mode. If nothing could be restored,
            // the root is expanded and selected.
            if (ViewMode != ConnectionViewMode.Favorites)
            {
                if (!this.ConnectionTreeStateHelper.LoadState())
                    this.ExpandRoot(true);
            }
            // Previously selected entries, groups included, are found again by ID and group path
            // in the rebuilt tree.
            if (currentSelection != null && currentSelection.Length != 0)
                this.SelectConnections(currentSelection, true);
            else
                this.ExpandRoot(true);

            if (!this.firstLoadDone)
            {
                this.firstLoadDone = true;
            }
        }

        public void LoadTreeState()
        {
            this.ConnectionTreeStateHelper.LoadState();
        }

        public void LoadSelectionState()
        {
            this.ConnectionTreeStateHelper.LoadSelectionState();
        }

        public void SaveTreeState()
        {
            this.ConnectionTreeStateHelper.SaveState();
        }

        /// <summary>
        /// ExpandToSelectedEntry finds the row by ID among visible rows, expands to it and selects
        /// it; the view then scrolls to the first selected row.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            this.ExpandToSelectedEntry(connection, extendSelection);
            this.ScrollToSelectedConnection();
        }

        public void SelectConnection(Connection connection)
        {
            this.SelectConnection(connection, false);
        }

        /// <summary>
        /// Looks up each connection by ID and group path. The first row found replaces the
        /// selection and later ones extend it. Connections with no visible row are skipped.
        /// </summary>
        public void SelectConnections(Connection[] connections, bool includeGroups = false)
        {
            bool extendSelection = false;
            TreeIter[] treeIters = connections.Select(x => this.FindItem(x.ID, x.GroupMain, includeGroups)).ToArray();
            foreach (TreeIter itr in treeIters)
            {
                if (!itr.Equals(TreeIter.Zero))
                {
                    TreePath selectedPath = this.ConnectionModelFilter.GetPath(itr);
                    this.SelectConnection(this.GetConnection(selectedPath), extendSelection);
                    extendSelection = true;
                }
            }
        }

        /// <summary>
        /// connectionRootType is not used; the group is found by name only.
        /// </summary>
        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            Connection group = this.FindConnectionGroup(groupName, false);
            this.SelectConnection(group);
        }

        public ITreeListNode[] CurrentSelectedNodes { get; }
        public ITreeList TreeView { get; }

        /// <summary>
        /// Shows the connected icon only if the row's connection still matches the given ID, group
        /// and remote app, is opened embedded, and belongs to the current ConnectionService data
        /// source.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!this.GetConnectionIter(id, groupName, remoteAppName, out var iter))
                return;

            var connection = ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
            if (connection != null && connection.ID == id && connection.IsRemoteApp(remoteAppName) && groupName == connection.GroupMain && OpenedConnectionManager.IsOpenedEmbedded(connection) && connection.DataSourceID == ConnectionService.DataSource.ID)
            {
                ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
            }
        }

        /// <summary>
        /// Restores the entry's normal small icon through its image index; the conditions checked
        /// when connecting are not repeated here.
        /// </summary>
        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!this.GetConnectionIter(id, groupName, remoteAppName, out var iter))
                return;

            var connection = ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;
            if (connection == null)
                return;

            var imgIndex = ImageManager.GetImageIndex(connection, false);
            var image = ImageManager.GetSmallImage(imgIndex).ToPixbuf();

            ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, image);
        }

        #endregion

        /// <summary>
        /// Favorites mode keeps the current selection, resets formatted names and loads favorites
        /// through the custom-folder loader. Private vault mode refreshes and reloads
        /// unconditionally. The default mode reloads only when the service reports new data or a
        /// refresh was forced.
        /// </summary>
        private void LoadConnections()
        {
            switch (this.ViewMode)
            {
                case ConnectionViewMode.Favorites:
                {
                    var cons = CurrentConnections;
                    var favorites = FavoriteManager.GetFavorites(FavoriteView.AllViewTypeSorted);
                    foreach (Connection favorite in favorites)
                        favorite.ResetNameFormatted();
                    this.LoadConnectionListInCustomFolders(favorites);
                    this.SelectConnections(cons);
                    break;
                }
                case ConnectionViewMode.PrivateVault:
                {
                    PrivateConnectionService.Refresh();
                    this.LoadConnectionList(PrivateConnectionService.Connections);
                    break;
                }
                default:
                {
                    if (ConnectionService.RefreshConnections() || this.forceRefreshConnectionView)
                    {
                        this.forceRefreshConnectionView = false;
                        this.LoadConnectionList(ConnectionService.Connections);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// An index of -1 falls back to image 0.
        /// </summary>
        private static Pixbuf GetGroupImage(Connection connectionGroup)
        {
            int index = ImageManager.GetImageIndex(connectionGroup, false);
            if (index == -1)
                index = 0;
            return ImageManager.GetSmallImage(index).ToPixbuf();
        }

        /// <summary>
        /// A null array becomes empty. With the hide option on, null entries and every entry whose
        /// Status equals the literal identifier are dropped: for that status the first clause
        /// rejects non-groups and the second rejects groups.
        /// </summary>
        private Connection[] FilterConnections(Connection[] connections)
        {
            if (connections == null)
                connections = new Connection[0];

            if (OptionManager.Options.TreeViewHideExpiredEntries)
            {
                connections = connections.Where(c => c != null &&
                                                 (c.ConnectionType != ConnectionType.Group || c.Status != "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}") && 
                                                  (!OptionManager.Options.TreeViewHideExpiredEntries || c.ConnectionType == ConnectionType.Group || c.Status != "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}")).ToArray();
            }

            return connections;
        }

        /// <summary>
        /// Builds the favorites layout: a root row, one subtree per custom folder holding its
        /// listed connections, and then every remaining connection directly under the root.
        /// </summary>
        private void LoadConnectionListInCustomFolders(Connection[] connections)
        {
            using (var _ = DebugStopwatchManager.Create("TreeView.LoadConnectionList"))
            {
                connections = this.FilterConnections(connections);
                
                LogManager.LogDebug($"Tree view is loading {connections.Length} connections");

                using (DebugStopwatchManager.Create("BeginUpdate"))
                {
                    try
                    {
                        ClearConnectionTree();
                        if (!RegistrationManager.IsReady ||
                            (DataSourceManager.DataSource.IsEnterpriseDataSource &&
                             !RegistrationManager.IsEnterpriseEdition))
                        {
                            // show enterprise mode msg.
                            ConnectionStore.AppendValues(null, UIResources.lblNoEnterpriseLicenseFound, null, true);
                            return;
                        }

                        if (!ConnectionManager.IsReady && !OfflineManager.IsOffline)
                        {
                            ConnectionStore.AppendValues(null, UIResources.lblNotConnected, null, true);
                            return;
                        }

                        // Connections are sorted by formatted name and removed from this list as
                        // folders claim them, so each one appears under at most one folder; the
                        // leftovers go under the root, sorted by Name.
                        List<Connection> items = new List<Connection>(connections.OrderBy(c => c.NameFormatted, StringComparer.OrdinalIgnoreCase));
                        ICustomConnectionFolder[] folders = CustomFolderManager.Folders;
                        var rootText = GetRootText();
                        SessionsRoot = InsertRoot();

                        // Exchanges the first and last folders before the loop, so the last
                        // folder's rows are appended first; with a single folder this changes
                        // nothing.
                        ICustomConnectionFolder swap = folders[0];
                        folders[0] = folders[folders.Length - 1];
                        folders[folders.Length - 1] = swap;

                        foreach (ICustomConnectionFolder folder in folders)
                        {
                            TreeIter grp = this.CreateGroupCustomFolder(SessionsRoot, folder);
                            // Folder IDs are matched case-insensitively against the string form of
                            // each connection ID. An ID with no loaded connection is rebuilt from
                            // the folder's payload, and its row is added only if its repository is
                            // accessible and exists.
                            foreach (string id in folder.IDs)
                            {
                                Connection findConnection = items.Find(c => c != null && StringUtils.AreCaseInsensitiveEquals(c.ID.ToString(), id));
                                if (findConnection != null)
                                {
                                    items.Remove(findConnection);
                                    this.CreateConnectionNode(grp, findConnection);
                                }
                                else
                                {
                                    findConnection = folder.CreateFromPayload(id);
                                    if (findConnection != null && RepositoryManager.HasAccessToRepositoryAndExists(findConnection.RepositoryID))
                                        this.CreateConnectionNode(grp, findConnection);
                                }
                            }
                        }

                        foreach (var item in items.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                        {
                            this.CreateConnectionNode(SessionsRoot, item);
                        }

                        // Path "0" is the root row inserted above, so its children are shown.
                        base.ExpandToPath(new TreePath("0"));
                    }
                    finally
                    {
                        // ShowAll runs in the finally block, so the status-message returns are
                        // also shown.
                        base.ShowAll();
                    }
                }
            }
        }

        /// <summary>
        /// The favorites root row has no tag, unlike the IntTag root of the ordinary layout.
        /// </summary>
        private TreeIter InsertRoot()
        {
            var root = ConnectionStore.AppendValues(ImageResources.NavFavoritesSmall.ToPixbuf(),
                UIResources.mnuFavorites, null,
                true);
            this.SessionsRoot = root;
            return root;
        }
        private TreeIter CreateGroupCustomFolder(TreeIter root, ICustomConnectionFolder folder)
        {
            // A folder without a name places its connections directly under the root.
            if (string.IsNullOrEmpty(folder.Name))
                return root;

            return this.FindTreeNodeCustomFolder(root, folder.Name, folder);
        }

        /// <summary>
        /// Walks the folder's backslash path like FindTreeNodeGroup, but creates folder-style rows
        /// tagged with the folder object. The final row's tag is then set to the folder again.
        /// </summary>
        private TreeIter FindTreeNodeCustomFolder(TreeIter treeNode, string groupName, ICustomConnectionFolder folder)
        {
            if (treeNode.Equals(null))
            {
                return TreeIter.Zero;
            }

            if (string.IsNullOrEmpty(groupName))
                groupName = "(Default)";

            // Trailing backslashes are trimmed so "A\B\" and "A\B" share one cache key; an empty
            // name becomes "(Default)".
            groupName = groupName.TrimEnd('\\');
            Dictionary<string, TreeIter> groups = this.GetGroupsDictionary(treeNode);

            if (groups.ContainsKey(groupName))
            {
                return groups[groupName];
            }

            // Example: "A\B\C" is walked as the keys "A", "A\B" and "A\B\C". Each step reuses or
            // creates a row under the previous one, labelled with the last segment only.
            string[] path = groupName.Split(new[] {'\\'});
            string pathKey = string.Empty;

            foreach (string text in path)
            {
                if (!string.IsNullOrEmpty(pathKey))
                    pathKey = pathKey + "\\" + text;
                else
                    pathKey = text;

                treeNode = this.FindTreeNodeSubGroupCustomFolder(treeNode, pathKey, text, folder);
            }

            ConnectionStore.SetValue(treeNode, CONN_TREE_COLUMN_TAG, folder); // 2nd column contiendra le folder
            return treeNode;
        }

        private TreeIter FindTreeNodeSubGroupCustomFolder(TreeIter root, string groupName, string text,
            ICustomConnectionFolder folder)
        {
            string groupKey = groupName;
            var groupsFavs = this.GetGroupsDictionaryFavs(root);
            if (groupsFavs.ContainsKey(groupKey))
                return groupsFavs[groupKey];

            var tree = ConnectionStore;

            // The row label is the last path segment, and the tag is the folder object rather than
            // a StringTag, so these rows are not treated as groups by IsGroupSelected.
            TreeIter grpTreeNode = tree.AppendValues(root, ImageResources.GroupFolderSmall.ToPixbuf(), this.TrimGroup(groupName), folder, true);
            if (!groupsFavs.ContainsKey(groupName)) groupsFavs.Add(groupKey, grpTreeNode);
            return grpTreeNode;
        }

        /// <summary>
        /// Returns the segment after the last backslash, for example "A\B" gives "B"; a name
        /// without backslashes is returned whole.
        /// </summary>
        private string TrimGroup(string groupName)
        {
            string[] group = groupName.Split(new[] { '\\' });
            return group[group.Length - 1];
        }

        private Dictionary<string, TreeIter> GetGroupsDictionaryFavs(TreeIter treeIter)
        {
            var root = treeIter;
            var tree = ConnectionStore;
            tree.IterParent(out var parent, root);
            if (!parent.Equals(null))
            {
                root = parent;
            }

            if (!this.groupNodes.ContainsKey(root))
                this.groupNodes.Add(root, new Dictionary<string, TreeIter>());

            return this.groupNodes[root];
        }

        private TreeIter CreateConnectionNode(TreeIter parent, Connection connection)
        {
            // Internet connectivity entries never get a row; TreeIter.Zero is returned instead.
            if (connection.ConnectionType == ConnectionType.InternetConnectivity)
            {
                return TreeIter.Zero;
            }
            return ConnectionStore.AppendValues(parent, ConnectionToValues(connection));
        }

        private object[] ConnectionToValues(Connection connection)
        {
            // Fills the first four columns in column order; the editable column is left at its
            // default of false.
            return new object[]
            {
                connection.SmallImage.ToPixbuf(),
                connection.NameFormatted,
                connection,
                true
            };
        }

        private TreeIter AddNode(string text)
        {
            // A top-level row with no image, tagged with a StringTag of its own text. It is used
            // for the session root (tag replaced afterwards) and for status messages.
            return ConnectionStore.AppendValues(null, text, new StringTag(text), true);
        }


        private Connection AsGroup(Connection connection)
        {
            // Returns the connection only when it is of Group type, so callers can pass any
            // connection and get null for ordinary entries.
            if (connection == null || connection.ConnectionType != ConnectionType.Group)
                return null;
            return connection;
        }

        /// <summary>
        /// Gives a group row its group icon, and replaces the label with the formatted group name
        /// only when that differs from GroupMain.
        /// </summary>
        private void AssignGroupValues(TreeIter treeNode, Connection connectionGroup)
        {
            if (treeNode.Equals(TreeIter.Zero) || connectionGroup == null)
                return;

            var tree = ConnectionStore;

            var image = GetGroupImage(connectionGroup);
            tree.SetValue(treeNode, CONN_TREE_COLUMN_IMAGE, image);

            if (connectionGroup.GroupMain != connectionGroup.GroupNameFormatted)
            {
                tree.SetValue(treeNode, CONN_TREE_COLUMN_NAME, connectionGroup.GroupNameFormatted);
            }
        }

        private void ClearConnectionTree()
        {
            // The selection handler is detached while the store is cleared, so removing selected
            // rows raises no selection callbacks.
            this.Selection.Changed -= this.OnTreeSelectionChanged;

            ConnectionStore?.Clear();
            // Cached group rows point into the cleared store, so the cache must be emptied at the
            // same time.
            this.groupNodes.Clear();

            this.Selection.Changed += this.OnTreeSelectionChanged;
        }

        private void CreateGroup(TreeIter root, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }
            this.FindTreeNodeGroup(root, groupName, connectionGroup);
        }

        /// <summary>
        /// Toggles expansion of the row at the given filter path; rows without children are
        /// ignored.
        /// </summary>
        private void ExpandCollapse(TreePath path)
        {
            this.ConnectionModelFilter.GetIter(out var iter, path);
            if (!this.ConnectionModelFilter.IterHasChild(iter))
                return;

            if (this.GetRowExpanded(path))
            {
                this.CollapseRow(path);
            }
            else
            {
                this.ExpandRow(path, false);
            }
        }

        private void ExpandRoot(bool selectRoot = true)
        {
            var firstConnection = FirstVisibleItem;
            // After a load, this resolves to path "0", the root row.
            var firstTreePath = ConnectionModelFilter.GetPath(firstConnection); // "0"

            if (this.ConnectionModelFilter.IterHasChild(FirstVisibleItem))
            {
                this.ExpandRow(firstTreePath, false);
            }

            if (selectRoot)
            {
                this.Selection.SelectPath(firstTreePath);
            }
        }

        /// <summary>
        /// Searches the filter model, which holds visible rows only, for the first row whose
        /// connection (group rows resolved to their group connection) has the entry's ID. It then
        /// expands to that row and selects it, clearing other selections unless extendSelection is
        /// set. Nothing changes when no row matches.
        /// </summary>
        private void ExpandToSelectedEntry(Connection selectedEntry, bool extendSelection = false)
        {
            TreePath path = new TreePath("0");
            bool pathFound = false;

            if (selectedEntry != null)
            {
                this.Model?.Foreach((model, treePath, iter) =>
                {
                    var conn = model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection c
                            ? c
                            : model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag o
                                ? this.FindConnectionGroup(o.Value, false)
                                : null;

                    Guid value = conn?.ID ?? Guid.Empty;

                    if (value != selectedEntry.ID)
                        return false;

                    // The path is copied so it remains usable after Foreach returns.
                    path = treePath.Copy();
                    pathFound = true;
                    return true;
                });
            }

            if (!pathFound)
                return;

            if (!extendSelection)
                this.Selection.UnselectAll();

            this.ExpandToPath(path);
            this.Selection.SelectPath(path);
        }

        private Connection FindConnectionGroup(string currentGroup, bool allowNull = true)
        {
            // Local view mode looks groups up among private connections; every other mode uses the
            // shared connection manager.
            if (UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.Local)
                return PrivateConnectionManager.FindConnectionGroup(currentGroup, allowNull);

            return ConnectionManager.FindConnectionGroup(currentGroup, allowNull);
        }

        /// <summary>
        /// Depth-first search over filter iters that checks the node before its children. An empty
        /// ID or Zero iter never matches, and group rows are compared through their group
        /// connection only when includeGroups is set.
        /// </summary>
        private TreeIter FindNode(TreeIter nodeParam, Guid connectionID, string groupName, bool includeGroups = false)
        {
            if (connectionID == Guid.Empty || nodeParam.Equals(TreeIter.Zero))
            {
                return TreeIter.Zero;
            }

            var item = ConnectionModelFilter.GetValue(nodeParam, CONN_TREE_COLUMN_TAG);
            Connection connection = item as Connection;
            if (includeGroups && connection == null)
            {
                if (item is StringTag grp)
                    connection = ConnectionManager.FindConnectionGroup(grp.Value, true);
            }

            if (connection != null && connection.ID == connectionID && connection.GroupMain == groupName)
            {
                return nodeParam;
            }

            for (int i = 0; ConnectionModelFilter.IterNthChild(out var iter, nodeParam, i); i++)
            {
                TreeIter node = this.FindNode(iter, connectionID, groupName, includeGroups);
                if (!node.Equals(TreeIter.Zero))
                {
                    return node;
                }
            }

            return TreeIter.Zero;
        }

        /// <summary>
        /// Finds or creates the row chain for a group path under treeNode and returns the deepest
        /// row. It uses the same path normalisation and step-by-step walk as the custom-folder
        /// version, but the rows it creates are tagged with StringTag.
        /// </summary>
        private TreeIter FindTreeNodeGroup(TreeIter treeNode, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
                groupName = "(Default)";

            groupName = groupName.TrimEnd('\\');
            Dictionary<string, TreeIter> groups = this.GetGroupsDictionary(treeNode);

            if (groups.ContainsKey(groupName))
            {
                return groups[groupName];
            }

            string[] path = groupName.Split(new[] { '\\' });
            string pathKey = string.Empty;

            foreach (string text in path)
            {
                if (!string.IsNullOrEmpty(pathKey))
                    pathKey = pathKey + "\\" + text;
                else
                    pathKey = text;

                treeNode = this.FindTreeNodeSubGroup(treeNode, pathKey, text);
            }

            // The group icon and label are applied only when a group connection was supplied;
            // indexer rows and plain path rows keep the defaults from FindTreeNodeSubGroup.
            if (connectionGroup != null && !treeNode.Equals(TreeIter.Zero))
            {
                this.AssignGroupValues(treeNode, connectionGroup);
            }

            return treeNode;
        }

        /// <summary>
        /// Looks in the cache first. It then scans root's direct children for a StringTag equal to
        /// the full path, and only then appends a new row and caches it under the full path.
        /// </summary>
        private TreeIter FindTreeNodeSubGroup(TreeIter root, string groupName, string text)
        {
            string groupKey = groupName;
            var groups = this.GetGroupsDictionary(root);
            if (groups.ContainsKey(groupKey))
                return groups[groupKey];

            var childModel = ConnectionStore;

            var exists = childModel.IterChildren(out var childIter, root);
            if (exists)
            {
                while (true)
                { 
                    var treeValue = childModel.GetValue(childIter, CONN_TREE_COLUMN_TAG);
                    if (treeValue != null && treeValue is StringTag tag)
                    {
                        if (tag.Value == groupName)
                        {
                            return childIter;
                        }
                    }

                    exists = childModel.IterNext(ref childIter);
                    if (!exists)
                    {
                        break;
                    }
                }
            }

            // Rows directly under the session root use image 0; deeper rows use the image of the
            // group connection found for the full path.
            var img = ImageManager.GetSmallImage(0).ToPixbuf();
            if (!root.Equals(SessionsRoot))
            {
                img = GetGroupImage(FindConnectionGroup(groupName));
            }

            var grpTreeNode = childModel.AppendValues(root, img, text, new StringTag(groupName), true);
            if (!groups.ContainsKey(groupName)) groups.Add(groupKey, grpTreeNode);
            return grpTreeNode;
        }

        private Connection GetConnection(int cursorX, int cursorY)
        {
            // When no row lies under the cursor, the current selection's first connection is
            // returned instead.
            if (!this.GetPathAtPos(cursorX, cursorY, out var treePath))
                return this.CurrentConnection;

            return this.GetConnection(treePath);
        }

        /// <summary>
        /// Returns null for the session root and for rows that have neither a Connection nor a
        /// StringTag tag; a group row resolves to its group connection.
        /// </summary>
        private Connection GetConnection(TreePath path)
        {
            if (!(this.Model is TreeModelFilter filter))
                return null;

            if (!filter.GetIter(out var tIter, path))
                return null;

            if (filter.ConvertIterToChildIter(tIter).Equals(this.SessionsRoot))
                return null;

            if (filter.GetValue(tIter, CONN_TREE_COLUMN_TAG) is Connection conn)
                return conn;

            if (!(filter.GetValue(tIter, CONN_TREE_COLUMN_TAG) is StringTag str))
                return null;

            return this.FindConnectionGroup(str.Value, false);
        }

        /// <summary>
        /// Searches the store, including rows hidden by the filter, and returns a store iter. A
        /// match needs equal ID and GroupMain and must pass IsRemoteApp.
        /// </summary>
        private bool GetConnectionIter(Guid id, string groupName, string remoteAppName, out TreeIter iter)
        {
            TreeIter connectionIter = TreeIter.Zero;

            ConnectionStore.Foreach((treeModel, treePath, treeIter) =>
            {
                if (!(treeModel.GetValue(treeIter, CONN_TREE_COLUMN_TAG) is Connection connection))
                    return false;

                if (connection.ID != id || connection.GroupMain != groupName || !connection.IsRemoteApp(remoteAppName))
                    return false;

                connectionIter = treeIter;
                return true;
            });

            iter = connectionIter;
            return !connectionIter.Equals(TreeIter.Zero);
        }

        /// <summary>
        /// Collects the connections beneath a row recursively, in child order, from whatever model
        /// is passed; callers pass the filter, so hidden rows are skipped. Connection rows are
        /// added without descending into their sub-connection rows. Example with
        /// includeConnectionGroup: group A holding c1 and subgroup A\B holding c2 gives [A, c1,
        /// A\B, c2].
        /// </summary>
        private Connection[] GetGroupConnections(ITreeModel model, TreeIter nodeParam, bool includeConnectionGroup)
        {
            List<Connection> list = new List<Connection>();
            if (includeConnectionGroup)
            {
                StringTag stringTag = model.GetValue(nodeParam, CONN_TREE_COLUMN_TAG) as StringTag;
                if (stringTag != null)
                {
                    Connection item = this.FindConnectionGroup(stringTag.Value, true);
                    if (item != null)
                        list.Add(item);
                    else
                    {
                        // When no stored group matches, a virtual group is created in private
                        // vault mode and obtained from ConnectionManager otherwise.
                        list.Add(this.ViewMode == ConnectionViewMode.PrivateVault
                            ? ConnectionManager.CreateVirtualGroupConnection(stringTag.Value)
                            : ConnectionManager.GetVirtualGroupConnection(stringTag.Value));
                    }
                }
            }

            if (model.IterHasChild(nodeParam))
            {
                var amtOfChildren = model.IterNChildren(nodeParam);
                for (int i = 0; i < amtOfChildren; i++)
                {
                    if (!model.IterNthChild(out var iter, nodeParam, i))
                        break;

                    if (!(model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection))
                    {
                        Connection[] groupConnections = this.GetGroupConnections(model, iter, includeConnectionGroup);
                        if (groupConnections.Length != 0)
                        {
                            list.AddRange(groupConnections);
                        }
                    }
                    else
                    {
                        list.Add(connection);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The dictionary is keyed by the row's parent when it has one, otherwise by the row
        /// itself. Example: creating "A" under the root and "A\B" under "A" both use the root's
        /// dictionary, while "A\B\C" uses the one keyed by "A"; keys are full paths, so entries do
        /// not collide.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeNode)
        {
            var tree = ConnectionStore;
            
            var root = treeNode;
            if (tree.IterParent(out var parent, root))
            {
                root = parent;
            }

            if (!this.groupNodes.ContainsKey(root))
                this.groupNodes.Add(root, new Dictionary<string, TreeIter>());

            return this.groupNodes[root];
        }

        private TreeIter GetGroupRoot(Connection connection)
        {
            // Every group hierarchy hangs from the session root; the connection argument does not
            // affect the result.
            return this.SessionsRoot;
        }

        private object GetTagFromPath(TreePath path)
        {
            // The path is resolved through its string form in the filter model; a null path yields
            // null.
            if (!ConnectionModelFilter.GetIterFromString(out var iter, path?.ToString()))
                return null;

            return ConnectionModelFilter.GetValue(iter, CONN_TREE_COLUMN_TAG);
        }

        /// <summary>
        /// Starts from the root connection's name, or the data source name when that name equals
        /// the default root name (ignoring case) or is empty. Private vault mode replaces it and
        /// Favorites mode returns its label with no suffix. The filtered and favorites-only
        /// suffixes are then appended. A RootException yields the not-connected label.
        /// </summary>
        private string GetRootText()
        {
            try
            {
                var root = RootConnectionManager.RootConnection;
                var result = UIResources.gbSessionList;
                var name = root.Name;
                if (name.ToUpper() == RootConnectionManager.DEFAULT_ROOT_NAME.ToUpper() || name == string.Empty)
                    result = ConnectionManager.DataSource.Name;
                else
                    result = name;

                switch (this.ViewMode)
                {
                    case ConnectionViewMode.Online:
                        break;
                    case ConnectionViewMode.PrivateVault:
                        result = UIResources.mnuPrivateVault;
                        break;
                    case ConnectionViewMode.Favorites:
                        return UIResources.lblFavorites;
                }

                if (this.IsFiltered)
                {
                    result = result + " " + UIResources.lblFilteredWithParenthesis;
                }

                if (this.IsFavorites)
                {
                    result = result + " - " + UIResources.lblFavoritesOnly;
                }

                return result;
            }
            catch (RootException)
            {
                return UIResources.lblNotConnected;
            }
        }

        /// <summary>
        /// With the option filter off, a non-empty custom string passes only connections whose name
        /// contains it case-insensitively, and null never passes; an empty custom string passes
        /// everything. Otherwise the decision is FilterManager.Include.
        /// </summary>
        private bool Include(Connection connection)
        {
            if (!this.UseOptionFilter)
            {
                if (!string.IsNullOrEmpty(this.CustomFilterString))
                {
                    var lower = FilterManager.ToCaseInsensitiveFilter(this.CustomFilterString);
                    if (connection != null && FilterManager.ToCaseInsensitiveFilter(connection.Name).Contains(lower))
                        return true;

                    return false;
                }

                return true;
            }

            return FilterManager.Include(connection, false);
        }

        /// <summary>
        /// Adds one connection row and, when the option is on, its sub-connections recursively. The
        /// Include check applies only at top level (parent Zero), so children of an included entry
        /// are added regardless. Group-type entries create or decorate their group row and then
        /// stop without adding a leaf.
        /// </summary>
        private void LoadConnectionInTreeNode(TreeIter root, TreeIter parent, Connection connection)
        {
            var tree = ConnectionStore;

            if (!this.Include(connection) && parent.Equals(TreeIter.Zero))
            {
                LogManager.LogDebug("Excluded connection: parent = null && IsExcluded");
                return;
            }

            if (connection.ConnectionType == ConnectionType.InternetConnectivity)
            {
                return;
            }

            TreeIter treeNode;
            if (parent.Equals(TreeIter.Zero))
            {
                var grp = root;
                if (!string.IsNullOrEmpty(connection.GroupMain))
                {
                    grp = FindTreeNodeGroup(root, connection.GroupMain, this.AsGroup(connection));
                }

                if (connection.ConnectionType == ConnectionType.Group)
                    return;

                // This layout shows the raw Name, while the custom-folder layout shows
                // NameFormatted.
                treeNode = tree.AppendValues(grp, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }
            else
            {
                if (connection.ConnectionType == ConnectionType.Group)
                    return;

                treeNode = tree.AppendValues(parent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }

            if (OpenedConnectionManager.IsOpenedEmbedded(connection))
                this.SetNodeConnected(treeNode);

            if (OptionManager.Options.LoadSubConnectionInTreeView)
            {
                foreach (Connection child in connection.Children)
                    this.LoadConnectionInTreeNode(root, treeNode, child);
            }
        }

        /// <summary>
        /// ConnectBefore runs this ahead of the default handler, so setting RetVal to true stops
        /// the view's own selection handling. A right press on a multi-selection is swallowed to
        /// keep the whole selection for the context menu, which the release then raises.
        /// </summary>
        [ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs arg)
        {
            if (arg.Event.Button == 3 && this.Selection.GetSelectedRows().Length > 1)
            {
                arg.RetVal = true;
                return;
            }

            // On a double click, the press is consumed if RowActivated already handled this
            // activation. Otherwise group and root rows toggle expansion and other rows raise
            // OnDoubleClick.
            if (arg.Event.Button == 1 && arg.Event.Type == EventType.TwoButtonPress)
            {
                if (this.reachActivateHandler)
                {
                    this.reachActivateHandler = false;
                    arg.RetVal = true;
                    return;
                }
                if (this.GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out var tPath))
                {
                    if (this.GetTagFromPath(tPath) is StringTag || (this.GetTagFromPath(tPath) as IntTag)?.Value == SESSION_ROOT_TAG)
                    {
                        this.ExpandCollapse(tPath);
                        return;
                    }
                    OnDoubleClick?.Invoke(this);
                    arg.RetVal = true;
                }
            }
            else if (!this.ShiftPressed && arg.Event.Button == 1 && arg.Event.Type == EventType.ButtonPress && this.Selection.GetSelectedRows().Length > 1)
            {
                // A plain left press on a row that is already part of a multi-selection freezes
                // the selection, so a drag can carry every selected row.
                this.GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out var tPath);
                if (tPath != null && this.Selection.PathIsSelected(tPath))
                {
                    this.Selection.SelectFunction = (selection, model, treePath, selected) => false;
                    this.isClickWaiting = true;
                }
            }
        }
        
        private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg)
        {
            if (arg.Event.Button == 3)
            {
                OnRightClick?.Invoke(this);
            }

            // When the frozen click ends without a drag, the selection function is restored. With
            // Ctrl the clicked row is unselected; otherwise the selection narrows to it. Example:
            // three rows selected and a click on the second leaves only the second.
            if (!this.ShiftPressed && this.isClickWaiting && arg.Event.Button == 1 && this.Selection.GetSelectedRows().Length > 1)
            {
                this.GetPathAtPos((int)arg.Event.X, (int)arg.Event.Y, out var tPath);
                this.Selection.SelectFunction = (selection, model, treePath, selected) => true;
                this.isClickWaiting = false;
                if (tPath != null && this.Selection.PathIsSelected(tPath))
                {
                    if (UIService.ControlPressed)
                        this.Selection.UnselectPath(tPath);
                    else
                    {
                        this.Selection.UnselectAll();
                        this.Selection.SelectPath(tPath);
                    }
                }
            }
        }

        private void OnKeyReleased(object sender, KeyReleaseEventArgs arg)
        {
            // Any key release clears the activation flag, so a later double click is handled by
            // OnButtonPressed again.
            this.reachActivateHandler = false;
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            // Activation comes from a double click or the Enter key; the flag stops the
            // double-click press from repeating the action.
            this.reachActivateHandler = true;

            if (this.GetTagFromPath(args.Path) is StringTag || (this.GetTagFromPath(args.Path) as IntTag)?.Value == SESSION_ROOT_TAG)
            {
                this.ExpandCollapse(args.Path);
                return;
            }

            OnDoubleClick?.Invoke(this);
            args.RetVal = true;
        }

        private void OnDragBegin(object sender, DragBeginArgs args)
        {
            // Starting a drag ends any pending frozen click and restores normal selection.
            this.Selection.SelectFunction = (selection, model, treePath, selected) => true;
            this.isClickWaiting = false;

            // The drop is refused when nothing is selected, when the root row is selected, or when
            // options, custom security, data source settings or policy disable drag and drop.
            this.dragCancelled = this.CurrentSelection.IsEmpty() || this.Selection.PathIsSelected(this.ConnectionModelFilter.GetPath(this.FirstVisibleItem)) ||
                Managers.OptionManager.Options.DisableDragAndDrop ||
                !Managers.SecurityManager.CustomSecurity.AllowDragAndDrop ||
                Managers.ConnectionManager.DataSourceSettings.DisableDragAndDrop ||
                Managers.PolicyManager.Policy.DisableDragAndDrop;
        }

        /// <summary>
        /// Moves the selected entries and groups into the group of the row under the drop point, or
        /// into the root when the drop lands on empty space or on the root. Checks run in order:
        /// checked-out entries, root permission, edit rights, move rights, then an optional
        /// confirmation. Afterwards the view refreshes, reselects and saves its state.
        /// </summary>
        private void OnDragDrop(object sender, DragDropArgs args)
        {
            if (!this.canDragDrop || this.dragCancelled)
            {
                return;
            }

            // Drops that offer the Ask action are ignored entirely.
            if ((args.Context.Actions & DragAction.Ask) != 0)
            {
                return;
            }

            // A Copy action (Ctrl held during the drag) is treated as a direct move, which skips
            // the confirmation prompt.
            bool isDirectMove = args.Context.SelectedAction == DragAction.Copy; // Ctrl 

            List<Connection> list = this.CurrentSelection.ToList();

            foreach (var conn in list)
            {
                if (Managers.ConnectionStateManager.IsCheckedOutByOtherUser(conn, false))
                {
                    UIService.ShowErrorMessage(MsgResources.TheSelectionCannotBeMovedBecauseItContainsAnEntryWhichIsCheckedOutByAnotherUser, false);
                    return;
                }
            }

            Connection connection = null;
            this.GetPathAtPos(args.X, args.Y, out var path);
            // Dropping onto the root row leaves connection null, so the move targets the root and
            // needs root permission.
            if (path != null && this.ConnectionModelFilter.GetIter(out var iter, path) && !iter.Equals(FirstVisibleItem))
            {
                connection = this.GetConnection(path);
            }

            if (connection == null && !RootConnectionManager.CanAddInRoot)
            {
                UIService.ShowErrorMessage(MsgResources.ShowAccessDeniedInRoot, false);
                return;
            }

            if (!Managers.SecurityManager.CanEdit(list.ToArray()).Result)
            {
                UIService.ShowErrorMessage(MsgResources.ShowAccessDenied, false);
                return;
            }

            if (!Managers.SecurityManager.CanMove)
            {
                UIService.ShowErrorMessage(MsgResources.ShowAccessDeniedMove, false);
                return;
            }

            if (Managers.OptionManager.Options.ConfirmOnDragAndDropMove && !isDirectMove && !UIService.ShowConfirmationMessage(MsgResources.DoYouReallyWantToMoveThisSelection, false, System.Windows.Forms.MessageBoxIcon.Question))
            {
                return;
            }

            var dataSource = Managers.PrivateConnectionManager.IsCurrent ? Managers.PrivateConnectionManager.PrivateDataSource : Managers.ConnectionManager.DataSource;
            // The move runs inside a data source batch that is always ended. Failures are only
            // logged, and the refresh below still runs.
            dataSource.BeginBatch();
            try
            {
                // Selected paths are ordered by depth. Connection rows and group-path rows are
                // then passed separately, with group paths taken from their StringTag values.
                var selection = this.Selection.GetSelectedRows(out var model).OrderBy(x => x.Depth).ToArray();

                Managers.GroupConnectionManager.MoveConnections(dataSource,
                    this,
                    connection == null ? string.Empty : connection.Group,
                    selection.Select(this.GetTagFromPath).OfType<Connection>().ToArray(),
                    selection.Where(x => this.GetTagFromPath(x) is StringTag).Select(x => (this.GetTagFromPath(x) as StringTag)?.Value).ToArray(),
                    (int)DragAction.Copy, isDirectMove);
            }
            catch (Exception ex)
            {
                Managers.LogManager.LogDebug(ex, false, true);
            }
            finally
            {
                dataSource.EndBatch();
            }
            this.RefreshView(false);
            if (connection != null)
                this.SelectConnection(connection);
            else
                this.SelectConnections(list.ToArray(), true);
            this.SaveTreeState();
        }

        /// <summary>
        /// With more than one row selected, only the main form's control states are updated;
        /// OnSelectionChange fires for single or empty selections only.
        /// </summary>
        private void OnTreeSelectionChanged(object sender, EventArgs args)
        {
            if (this.Selection.CountSelectedRows() > 1)
            {
                UIManager.FrmMain.SetControlStates();

                return;
            }

            OnSelectionChange?.Invoke(this);
        }

        /// <summary>
        /// Applies the inline rename unless the text is empty or Escape was pressed. For a group,
        /// the new name is normalised, prefixed with the parent path and passed to RenameGroup, and
        /// nothing happens if the path is unchanged. Other entries are renamed and saved;
        /// sub-connections are saved through their parent. The tree is then force-refreshed and the
        /// renamed item reselected.
        /// </summary>
        private void OnEditingDone(object sender, EventArgs args)
        {
            var entry = (Entry)sender;
            try
            {
                var newName = entry.Text;
                if (string.IsNullOrEmpty(newName) || escapePressed)
                    return;

                if (connectionToRename.ConnectionType == ConnectionType.Group)
                {
                    var nameValid = newName;
                    nameValid = nameValid.Trim('\\');
                    // Example: with parent "A" and typed text "\B\\C\", trimming gives "B\\C",
                    // collapsing gives "B\C", and the new path is "A\B\C".
                    while (nameValid.Contains("\\\\"))
                        nameValid = nameValid.Replace("\\\\", "\\");

                    var parentLocalPath = string.Empty;
                    if (!string.IsNullOrEmpty(connectionToRename.ParentGroupName))
                        parentLocalPath = connectionToRename.ParentGroupName + "\\";

                    var oldName = connectionToRename.GroupMain;
                    var name = parentLocalPath + nameValid;
                    if (oldName == name)
                        return;

                    ActionManager.RenameGroup(oldName, name, Guid.Empty);
                    connectionToRename.GroupMain = name;
                }
                else
                {
                    connectionToRename.Name = newName;
                    if (connectionToRename.IsChild)
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connectionToRename.Parent);
                    }
                    else
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connectionToRename);
                    }
                }
                this.forceRefreshConnectionView = true;
                this.RefreshView(true);

                // After a group rename the old connection object is replaced by the group found
                // under its new path, so the selection lands on the refreshed row.
                if (connectionToRename.ConnectionType == ConnectionType.Group)
                    connectionToRename = this.FindConnectionGroup(connectionToRename.GroupMain, false);
                this.SelectConnection(connectionToRename);
            }
            finally
            {
                // Cleanup runs even when the rename was skipped. It clears the editable flag on
                // whichever row is selected after the refresh, resets the Escape state and
                // detaches the editor handlers added in OnEditStarted.
                this.forceRefreshConnectionView = false;
                var path = this.Selection.GetSelectedRows()[0];
                this.ConnectionModelFilter.GetIter(out var iter, path);
                ConnectionStore.SetValue(ConnectionModelFilter.ConvertIterToChildIter(iter), CONN_TREE_COLUMN_EDITABLE, false);
                this.escapePressed = false;
                entry.EditingDone -= this.OnEditingDone;
                entry.KeyPressEvent -= this.OnEditingCellKeyPressed;
            }
        }

        /// <summary>
        /// Handlers are attached to each new editor here and removed in OnEditingDone, so they do
        /// not accumulate across edits.
        /// </summary>
        private void OnEditStarted(object sender, EditingStartedArgs args)
        {
            ((Entry)args.Editable).KeyPressEvent += this.OnEditingCellKeyPressed;
            args.Editable.EditingDone += this.OnEditingDone;
        }
        
        /// <summary>
        /// ConnectBefore records the key before the entry handles it, so Escape is already noted
        /// when the cancelled edit reaches OnEditingDone.
        /// </summary>
        [ConnectBefore]
        private void OnEditingCellKeyPressed(object sender, KeyPressEventArgs arg)
        {
            this.escapePressed = arg.Event.Key == Keym.Escape;
        }

        private void SetNodeConnected(TreeIter node)
        {
            // Expects a store iter; LoadConnectionInTreeNode passes the row it has just appended.
            ConnectionStore?.SetValue(node, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }

        /// <summary>
        /// The explicit interface member forwards to the view's own ExpandAll.
        /// </summary>
        void ITreeConnectionSource.ExpandAll()
        {
            this.ExpandAll();
        }
    }
}

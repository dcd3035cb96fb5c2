/*
 * Keeps one saved state per data source and view mode in a static dictionary shared by every
 * instance. SaveState records the expanded and selected rows as string keys built by GetKey, not
 * as paths or iters, so the state still applies to a rebuilt model. LoadState re-expands those
 * rows and LoadSelectionState reselects them, so SaveState has to run before the model is replaced
 * and the two load methods after the new model is set. EnableDragDrop is independent of the state
 * and only registers the tree for entry drags.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Controls
{
    // Keeps which folders of a connection tree are expanded and which rows are selected, so that a reload (refresh,
    // filter, view switch) shows the tree as the user left it; one state per data source and kind of view. Also
    // makes the tree a source and a target of entry drags.
    public class ConnectionTreeStateHelper
    {
        private const int TagColumn = ConnectionTreeView.CONN_TREE_COLUMN_TAG;
        /// <summary>
        /// Lives for the whole process; each SaveState replaces the entry for its key.
        /// </summary>
        private static readonly Dictionary<string, TreeState> states = new Dictionary<string, TreeState>();
        /// <summary>
        /// A single private target, and TargetFlags.Widget limits drops to the same widget the drag
        /// started from.
        /// </summary>
        private static readonly TargetEntry[] dragTargets = { new TargetEntry("application/x-rdm-entries", TargetFlags.Widget, 0) };

        private readonly ConnectionTreeView tree;

        public ConnectionTreeStateHelper(ConnectionTreeView tree)
        {
            this.tree = tree ?? throw new ArgumentNullException(nameof(tree));
        }

        /// <summary>
        /// The data source id and the view mode joined by "|"; with no data source the id part is
        /// empty.
        /// </summary>
        private string StateKey => (ConnectionManager.DataSource?.ID.ToString() ?? string.Empty) + "|" + this.tree.ViewMode;

        public void EnableDragDrop()
        {
            // Drags start with the primary button and can move or copy.
            this.tree.EnableModelDragSource(ModifierType.Button1Mask, dragTargets, DragAction.Move | DragAction.Copy);
            this.tree.EnableModelDragDest(dragTargets, DragAction.Move | DragAction.Copy);
        }

        public void SaveState()
        {
            if (this.tree.Model == null)
                return;

            var state = new TreeState();
            // Rows for which GetKey returns null are not remembered.
            this.tree.MapExpandedRows((view, path) =>
            {
                string key = this.GetKey(path);
                if (key != null)
                    state.Expanded.Add(key);
            });

            foreach (TreePath path in this.tree.Selection.GetSelectedRows())
            {
                string key = this.GetKey(path);
                if (key != null)
                    state.Selected.Add(key);
            }

            // Overwrites any earlier state for this data source and view mode.
            states[this.StateKey] = state;
        }

        // Expands the folders that were expanded; false when this tree has no saved state.
        public bool LoadState()
        {
            // Returns false when there is no model or nothing was saved for this key.
            if (this.tree.Model == null || !states.TryGetValue(this.StateKey, out TreeState state))
                return false;

            this.ForEachRow(path =>
            {
                string key = this.GetKey(path);
                if (key != null && state.Expanded.Contains(key))
                    this.tree.ExpandRow(path, false);
            });

            return true;
        }

        public void LoadSelectionState()
        {
            // An empty saved selection leaves the current selection untouched.
            if (this.tree.Model == null || !states.TryGetValue(this.StateKey, out TreeState state) || state.Selected.Count == 0)
                return;

            // The old selection is cleared so that only the saved rows end up selected.
            this.tree.Selection.UnselectAll();
            this.ForEachRow(path =>
            {
                string key = this.GetKey(path);
                if (key != null && state.Selected.Contains(key))
                {
                    // Expanding the parents first makes the selected row visible even when a
                    // parent was not saved as expanded.
                    this.tree.ExpandToPath(path);
                    this.tree.Selection.SelectPath(path);
                }
            });
        }

        // A key that names the row across reloads: the entry's id, or the folder's path.
        private string GetKey(TreePath path)
        {
            // Returns null for a missing path or one that no longer exists in the model.
            if (path == null || !this.tree.Model.GetIter(out TreeIter iter, path))
                return null;

            // The prefixes keep entry ids, group values and folder names from colliding; rows with
            // any other tag get a key only at depth 1, and all of those share the key "root".
            switch (this.tree.Model.GetValue(iter, TagColumn))
            {
                case Connection connection:
                    return "c:" + connection.ID;
                case StringTag group:
                    return "g:" + group.Value;
                case ICustomConnectionFolder folder:
                    return "f:" + folder.Name;
                default:
                    return path.Depth == 1 ? "root" : null;
            }
        }

        private void ForEachRow(Action<TreePath> action)
        {
            var paths = new List<TreePath>();
            // Paths are copied because the one given to the callback is only valid during that
            // call, and collecting them first keeps expanding and selecting outside the model
            // walk; returning false continues the walk.
            this.tree.Model.Foreach((model, path, iter) =>
            {
                paths.Add(path.Copy());
                return false;
            });

            foreach (TreePath path in paths)
                action(path);
        }

        private sealed class TreeState
        {
            /// <summary>
            /// Ordinal comparison, so keys match case-sensitively.
            /// </summary>
            public HashSet<string> Expanded { get; } = new HashSet<string>(StringComparer.Ordinal);

            public HashSet<string> Selected { get; } = new HashSet<string>(StringComparer.Ordinal);
        }
    }
}

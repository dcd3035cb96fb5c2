using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Gtk;

namespace Client.Views.Controls
{
    // A row of a connection tree, as ITreeConnectionSource hands rows around.
    public sealed class ConnectionTreeNode : ITreeListNode
    {
        public ConnectionTreeNode(TreePath path)
        {
            this.Path = path;
        }

        public TreePath Path { get; }
    }

    public partial class ConnectionTreeView
    {
        // The entries under a folder row (and the folders themselves when asked); under the selected folders when no
        // row is given.
        public Connection[] GetGroupConnections(ITreeListNode nodeParam, bool includeConnectionGroup)
        {
            // A ConnectionTreeNode names a single row; any other node, null included, falls back
            // to every selected row.
            var paths = nodeParam is ConnectionTreeNode node ? new[] { node.Path } : this.Selection.GetSelectedRows();
            var result = new List<Connection>();
            foreach (TreePath path in paths)
            {
                if (this.Model.GetIter(out TreeIter iter, path))
                    result.AddRange(this.GetGroupConnections(this.Model, iter, includeConnectionGroup));
            }

            // Selected folders nested in one another yield the same entries more than once;
            // Distinct keeps each entry once, in the order first met.
            return result.Distinct().ToArray();
        }

        // Loads the entries again (keeping the expanded folders and, when asked, the selection).
        public void Refresh(bool keepSelection)
        {
            // Taken before the reload so it can be restored afterwards; the empty array skips the
            // restore.
            Connection[] selection = keepSelection ? this.CurrentSelection : new Connection[0];
            this.RefreshView(false);
            if (selection.Length > 0)
                this.SelectConnections(selection, true);
        }
    }
}

/*
 * Keeps a plain array of entries as the selection and answers each IConnectionSource query from it
 * with LINQ, either dropping groups or taking the first match. The Select methods replace the
 * array, and nothing is redrawn or raised.
 */
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    // A selection of entries that no view shows (an entry made by a browser extension, say): the entries are the
    // selection, the first one is the current one.
    public class VirtualConnectionSource : IConnectionSource
    {
        private Connection[] connections;

        public VirtualConnectionSource(Connection[] connections)
        {
            // A null selection becomes an empty array, so every query below can enumerate without
            // a null check.
            this.connections = connections ?? new Connection[0];
        }

        public Connection CurrentConnection => this.CurrentConnections.FirstOrDefault();

        /// <summary>
        /// Groups are left out here, so CurrentConnection is null when only groups are selected,
        /// while CurrentConnectionWithGroup returns the first entry of any type.
        /// </summary>
        public Connection[] CurrentConnections => this.connections.Where(c => c.ConnectionType != ConnectionType.Group).ToArray();

        public Connection[] CurrentConnectionsWithGroups => this.connections;

        public Connection CurrentConnectionWithGroup => this.connections.FirstOrDefault();

        public Connection CurrentFocusedConnection => this.CurrentConnectionWithGroup;

        public string CurrentGroup => this.CurrentConnectionWithGroup?.Group;

        public Connection CurrentGroupConnection => this.connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group);

        public bool IsConnectionRootSelected => false;

        public bool IsGroupSelected => this.CurrentGroupConnection != null;

        // Nothing shows these entries, so there is nothing to redraw.
        public void RefreshView(bool checkOnline)
        {
        }

        public void SelectConnection(Connection connection)
        {
            this.SelectConnection(connection, false);
        }

        public void SelectConnection(Connection connection, bool extendSelection)
        {
            if (connection == null)
                return;

            // Extending appends the entry and drops duplicates, keeping the earlier order;
            // otherwise the selection becomes just this entry.
            this.connections = extendSelection ? this.connections.Concat(new[] { connection }).Distinct().ToArray() : new[] { connection };
        }

        public void SelectConnections(Connection[] connections, bool includeGroups = false)
        {
            // Unlike the constructor, groups are dropped unless includeGroups is true; a null
            // array clears the selection.
            this.connections = (connections ?? new Connection[0]).Where(c => includeGroups || c.ConnectionType != ConnectionType.Group).ToArray();
        }

        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            // Group names are compared ignoring case; when no group matches, the selection stays
            // as it was.
            var groups = this.connections.Where(c => c.ConnectionType == ConnectionType.Group && string.Equals(c.Group, groupName, System.StringComparison.OrdinalIgnoreCase)).ToArray();
            if (groups.Length > 0)
                this.connections = groups;
        }
    }
}

/*
 * Lets commands act on whichever view currently holds the user's selection without knowing its
 * type. They read the single, multiple or focused selected entries and the selected group through
 * it, then change the selection or refresh the view through the same members.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    // Something that shows entries and has a selection of them: the main form, a navigation tree, a dashboard.
    public interface IConnectionSource
    {
        Connection CurrentConnection { get; }

        Connection[] CurrentConnections { get; }

        Connection[] CurrentConnectionsWithGroups { get; }

        Connection CurrentConnectionWithGroup { get; }

        Connection CurrentFocusedConnection { get; }

        string CurrentGroup { get; }

        Connection CurrentGroupConnection { get; }

        bool IsConnectionRootSelected { get; }

        bool IsGroupSelected { get; }

        void RefreshView(bool force);

        void SelectConnection(Connection connection);

        void SelectConnection(Connection connection, bool extendSelection);

        void SelectConnections(Connection[] connections, bool includeGroups = false);

        void SelectGroup(string groupName, ConnectionRootType connectionRootType);
    }
}

/*
 * Tracks open connections: the list of OpenedConnection items, the last opened connection, and
 * whether a connection is open or may be opened more than once. Close and Find take the
 * connection's Guid, and Find returns its ConnectionWatcher.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOpenedConnectionService : IService
    {
        bool IsCurrent { get; }
        Connection LastOpenConnection { get; }
        OpenedConnection[] OpenedConnections { get; }

        bool AllowMultipleConnection(Connection connection);
        void ClearLastOpenConnection();
        void Close(Guid connectionId);
        ConnectionWatcher Find(Guid id);
        bool IsOpened(Connection connection);
        void UpdateOpenedConnections();
    }
}

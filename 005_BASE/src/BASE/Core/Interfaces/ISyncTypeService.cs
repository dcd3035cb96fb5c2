/*
 * Lists sync type descriptors and sync connections, finds a descriptor by sync type and subtype,
 * and builds a type ID from the same pair. SyncConnections is exposed as a mutable List.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISyncTypeService : IService
    {
        SyncTypeDescriptor[] Descriptors { get; }
        List<Connection> SyncConnections { get; }

        SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType);
        string GetTypeID(SyncConnectionType connectionType, string connectionSubType);
    }
}

/*
 * Tracks open sessions via the registered IOpenedConnectionService: the array of opened
 * connections, checks on a Connection, and lookup or closing by Guid.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IOpenedConnectionService (see ServiceContainer).
    public static class OpenedConnectionService
    {
        public static IOpenedConnectionService Instance => ServiceContainer.Resolve<IOpenedConnectionService>();

        /// <summary>
        /// Returns the implementation's array as is, fetched anew on each read.
        /// </summary>
        public static OpenedConnection[] OpenedConnections
        {
            get => Instance.OpenedConnections;
        }

        public static bool AllowMultipleConnection(Connection connection) => Instance.AllowMultipleConnection(connection);

        public static void Close(Guid connectionId) => Instance.Close(connectionId);

        /// <summary>
        /// Find and Close take a Guid, while IsOpened and AllowMultipleConnection take the
        /// Connection itself. A caller holding only an id therefore goes through Find or Close.
        /// </summary>
        public static ConnectionWatcher Find(Guid id) => Instance.Find(id);

        public static bool IsOpened(Connection connection) => Instance.IsOpened(connection);
    }
}

using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The opened sessions (see <see cref="OpenedConnectionManager"/>).</summary>
    public class OpenedConnectionService : IOpenedConnectionService
    {
        public string ServiceName => nameof(OpenedConnectionService);

        public bool IsCurrent => OpenedConnectionManager.IsCurrent;

        public Connection LastOpenConnection => OpenedConnectionManager.LastOpenConnection;

        public OpenedConnection[] OpenedConnections => OpenedConnectionManager.OpenedConnections;

        /// <summary>
        /// Whether the entry may be opened again while a session of it is opened: its "allow multiple connections"
        /// setting; by default sessions of an entry are opened once (the opened one is focused instead).
        /// </summary>
        public bool AllowMultipleConnection(Connection connection)
        {
            return connection != null && connection.MetaInformation.AllowMultipleConnections == DefaultBoolean.True;
        }

        public void ClearLastOpenConnection()
        {
            OpenedConnectionManager.ClearLastOpenConnection();
        }

        public void Close(Guid connectionId)
        {
            OpenedConnectionManager.Close(connectionId);
        }

        public ConnectionWatcher Find(Guid id)
        {
            return OpenedConnectionManager.Find(id);
        }

        public bool IsOpened(Connection connection)
        {
            return OpenedConnectionManager.IsOpened(connection);
        }

        public void UpdateOpenedConnections()
        {
            OpenedConnectionManager.UpdateOpenedConnections();
        }
    }
}

using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// A session that a connector follows by its own means (no process of ours, no embedded view): it is open until
    /// the connector closes it.
    /// </summary>
    public class CustomConnectionResult : ConnectionResult
    {
        public CustomConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode mode)
            : base(connectionType, connection, mode)
        {
        }

        public CustomConnectionResult(Guid id, ConnectionType connectionType, Connection connection, OpenConnectionMode mode)
            : base(id, connectionType, connection, mode)
        {
        }
    }
}

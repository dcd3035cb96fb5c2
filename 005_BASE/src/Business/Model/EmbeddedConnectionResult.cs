using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    // A session shown inside the main window; EmbeddedContainer is the tab (or undocked window) holding its view.
    public class EmbeddedConnectionResult : ConnectionResult
    {
        public EmbeddedConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode mode)
            : base(connectionType, connection, mode)
        {
        }

        public EmbeddedConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode mode, object embeddedContainer)
            : base(connectionType, connection, mode)
        {
            this.EmbeddedContainer = embeddedContainer;
        }

        public object EmbeddedContainer { get; set; }
    }
}

using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    // Outcome of a refresh: whether the data source was reloaded, and the refreshed instances of the asked entries.
    public class RefreshConnectionResult
    {
        public RefreshConnectionResult(bool hasRefreshed)
            : this(hasRefreshed, new Connection[0])
        {
        }

        public RefreshConnectionResult(bool hasRefreshed, Connection connection)
            : this(hasRefreshed, connection == null ? new Connection[0] : new[] { connection })
        {
        }

        public RefreshConnectionResult(bool hasRefreshed, Connection[] connections)
        {
            this.HasRefreshed = hasRefreshed;
            this.Connections = connections ?? new Connection[0];
        }

        public bool HasRefreshed { get; }

        public Connection[] Connections { get; }

        public Connection Connection => this.Connections.FirstOrDefault();
    }
}

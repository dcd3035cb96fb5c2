using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>The connection log gets the end time of a session in a tab, a quick connect one too, when it closes.</summary>
    [Collection("Program")]
    public class EmbeddedSessionLogTests
    {
        public EmbeddedSessionLogTests(ProgramState program)
        {
        }

        [Fact]
        public void ClosingAQuickConnectTabLogsTheEndTime()
        {
            // A quick connect entry is not added to the data source, yet its session is still
            // logged.
            var entry = new Connection { ConnectionType = ConnectionType.NativeSshShell, Name = "127.0.0.1", IsQuickConnect = true };
            var result = new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default);
            // The log row carries the result's ID, tying it to this session.
            LogManager.LogConnectionOpened(new LogConnectionOpenedInfo(entry, DataSourceManager.DataSourceID, entry.RepositoryID, "Open session", string.Empty, result.ID));
            // The session is registered as opened so its close can reach the log.
            OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(result, null, string.Empty));
            Assert.NotEmpty(ConnectionManager.DataSource.Log.GetOpenedConnectionInfo(entry.ID));

            // Disconnecting closes the session. Its log gets the end time, so no opened row
            // remains.
            result.Disconnect();

            Assert.Empty(ConnectionManager.DataSource.Log.GetOpenedConnectionInfo(entry.ID));
        }
    }
}

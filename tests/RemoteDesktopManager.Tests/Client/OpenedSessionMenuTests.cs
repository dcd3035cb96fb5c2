using System.Linq;
using Client.Menus;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    /// <summary>
    /// Tests in the "Program" collection never run in parallel with each other, so the program's
    /// static managers see one test at a time.
    /// </summary>
    [Collection("Program")]
    public class OpenedSessionMenuTests
    {
        public OpenedSessionMenuTests(ProgramState program)
        {
        }

        // The Opened list's context menu of a quick connect session, whose entry is not in the vault, offers Show and Close.
        [Fact]
        public void QuickConnectSessionCanBeShownAndClosed()
        {
            // Gtk needs a display before it initializes, so the display is ensured first.
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var entry = new Connection { ConnectionType = ConnectionType.NativeSshShell, Name = "127.0.0.1", IsQuickConnect = true };
            var result = new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default);
            OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(result, null, string.Empty));
            try
            {
                // Single needs exactly one opened session with this entry's ID.
                var menu = new OpenedSessionMenu(OpenedConnectionManager.OpenedConnections.Single(session => session.ConnectionID == entry.ID));
                Assert.True(menu.Children.Single(item => item.Name == "mnuFocus").Sensitive);
                Assert.True(menu.Children.Single(item => item.Name == "mnuClose").Sensitive);
                menu.Destroy();
            }
            finally
            {
                // In finally so the session is ended even when an assertion fails.
                result.Disconnect();
            }
        }
    }
}

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>An entry set (in its settings) to prompt for the alternate host opens on the host the user picks.</summary>
    [Collection("Program")]
    public class AlternateHostTests
    {
        public AlternateHostTests(ProgramState program)
        {
        }

        [Fact]
        public void PromptForSelectionOpensThePickedHost()
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp", Host = "127.0.0.1", AlternateHosts = "localhost" };
            entry.AlternateHostMode = AlternateHostMode.PromptForActive;
            // The stub UI returns this as the host the user picks from the list.
            ProgramState.Answers["ShowSelectFromAlternateHostList"] = "localhost";
            try
            {
                Assert.Equal("localhost", ConnectionManager.Prepare(entry, false, true, false).Host);
            }
            finally
            {
                ProgramState.Answers.Remove("ShowSelectFromAlternateHostList");
            }
        }
    }
}

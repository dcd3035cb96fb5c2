using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>The connection log: a session opened in an outside program is logged when it opens and when the program ends,
    /// and the entry's Logs tab lists it in the time frames it falls in.</summary>
    [Collection("Program")]
    public class ConnectionLogTests
    {
        private readonly ProgramState program;

        public ConnectionLogTests(ProgramState program)
        {
            this.program = program;
        }

        [Fact]
        public void OpenedAndClosedSessionIsLoggedInItsTimeFrame()
        {
            // The session's program (vncviewer) is one that ends at once.
            string bin = Directory.CreateDirectory(Path.Combine(program.Folder, "bin")).FullName;
            // The session's program exits at once, so the session ends without a real viewer.
            File.WriteAllText(Path.Combine(bin, "vncviewer"), "#!/bin/sh\nexit 0\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "vncviewer")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // bin goes first so this script is found before any installed vncviewer.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            var entry = new Connection { ConnectionType = ConnectionType.VNC, Name = "vnc-" + Guid.NewGuid() };
            entry.VNC.Host = "127.0.0.1";
            ProgramState.Add(entry);
            try
            {
                // A Process means the external program was started.
                Assert.NotNull(ConnectionManager.OpenConnection(entry, new OpenConnectionParameter(OpenConnectionMode.External)).Process);
            }
            finally
            {
                // PATH is restored once the program has started, and also when opening throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // As the entry's Logs tab lists them for a time frame (ConnectionLogListView.RefreshData).
            ConnectionLogEntity[] Logs(DateFilter timeFrame) => ConnectionManager.DataSource.Log.GetLog(new LogFilter
            {
                ConnectionID = entry.ID,
                StartDate = BusinessHelper.GetStartDate(timeFrame),
                EndDate = BusinessHelper.GetEndDate(timeFrame),
            });

            // The end time is logged once the process exits, not during the open call. This waits
            // up to 100 × 100 ms = 10 s for it.
            for (int wait = 0; wait < 100 && Logs(DateFilter.Today).All(log => log.EndDateTime == null); wait++)
            {
                Thread.Sleep(100);
            }

            // Exactly one log today, and it has its end time.
            Assert.NotNull(Assert.Single(Logs(DateFilter.Today)).EndDateTime);
            // A session opened now is not in yesterday's time frame.
            Assert.Empty(Logs(DateFilter.Yesterday));
        }
    }
}

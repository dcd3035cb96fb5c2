using System;
using System.IO;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>The VPN opened before a session: a custom VPN runs its open and close commands (here: a shell writing to a file).</summary>
    [Collection("Program")]
    public class VPNManagerTests
    {
        private readonly string log;

        public VPNManagerTests(ProgramState program)
        {
            // Each test gets its own log file, so lines from other tests never count.
            log = Path.Combine(program.Folder, "vpn-" + Guid.NewGuid().ToString("N") + ".log");
        }

        private Connection Entry(string group, VPNApplication application, VPNMode mode)
        {
            var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "ssh-" + Guid.NewGuid(), Group = group, Host = "intranet1" };
            entry.VPN.Mode = mode;
            entry.VPN.Application = application;
            // The VPN name includes this test's unique log name, so entries built by one test
            // share a VPN only with each other.
            entry.VPN.Name = "corp-" + Path.GetFileName(log);
            entry.VPN.ExecutableFileName = "/bin/sh";
            entry.VPN.OpenArguments = "-c \"echo open >> " + log + "\"";
            entry.VPN.CloseArguments = "-c \"echo close >> " + log + "\"";
            return entry;
        }

        /// <summary>The commands run so far (they run as separate processes).</summary>
        private string[] Commands(int expected)
        {
            Func<string[]> lines = () => File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            // This waits up to 100 × 50 ms = 5 s for the expected number of lines, because the
            // commands run as separate processes.
            for (int i = 0; i < 100 && lines().Length < expected; i++)
            {
                Thread.Sleep(50);
            }

            // This extra wait lets an unexpected later line, such as a second "open", reach the
            // file so the equality checks catch it. With expected 0 it is the only wait.
            Thread.Sleep(100);
            return lines();
        }

        [Fact]
        public void SharedVPNOpensOnceAndClosesWithItsLastSession()
        {
            Connection first = Entry(string.Empty, VPNApplication.Custom, VPNMode.NewSession);
            Connection second = Entry(string.Empty, VPNApplication.Custom, VPNMode.NewSession);

            VpnResult opened = VPNManager.OpenVPN(first);
            VpnResult shared = VPNManager.OpenVPN(second);

            Assert.True(opened.Opened && !opened.AlreadyOpened);
            Assert.True(shared.Opened && shared.AlreadyOpened);
            Assert.Equal(new[] { "open" }, Commands(1));

            // Closing one of two sessions keeps the VPN open; only the last close runs the close
            // command, and a further close returns false.
            Assert.True(VPNManager.CloseVPN(second, false));
            Assert.True(VPNManager.IsOpened(first));
            Assert.True(VPNManager.CloseVPN(first, false));
            Assert.False(VPNManager.IsOpened(first));
            Assert.Equal(new[] { "open", "close" }, Commands(2));
            Assert.False(VPNManager.CloseVPN(first, false));
        }

        [Fact]
        public void EntryInheritsTheVPNOfItsFolder()
        {
            string name = "Vpn" + Guid.NewGuid().ToString("N");
            Connection folder = Entry(string.Empty, VPNApplication.Custom, VPNMode.NewSession);
            folder.ConnectionType = ConnectionType.Group;
            folder.Name = folder.Group = name;
            // The folder is added first; index 1 is the entry that inherits from it.
            Connection entry = ProgramState.Add(folder, Entry(name, VPNApplication.None, VPNMode.Inherited))[1];

            // As opening the session does: the entry is prepared, then its VPN opened.
            entry = ConnectionManager.Prepare(ConnectionManager.FindConnection(entry.ID), false, false, true);
            VpnResult result = VPNManager.OpenVPN(entry);
            try
            {
                Assert.True(result.Opened);
                Assert.Equal(VPNApplication.Custom, entry.VPN.Application);
                Assert.Equal(new[] { "open" }, Commands(1));
            }
            finally
            {
                // This is in finally so that a failing assertion does not leave the VPN counted as
                // open for later tests.
                VPNManager.CloseVPN(entry, true);
            }
        }

        [Fact]
        public void VPNKindWithoutAClientOnLinuxIsNotOpened()
        {
            Connection entry = Entry(string.Empty, VPNApplication.Microsoft, VPNMode.NewSession);

            Assert.False(VPNManager.OpenVPN(entry).Opened);
            Assert.False(VPNManager.IsOpened(entry));
            Assert.Empty(Commands(0));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Entry
{
    /// <summary>The XML that data sources, import and export store an entry as.</summary>
    [Collection("Program")]
    public class ConnectionSerializationTests
    {
        private readonly ProgramState program;

        public ConnectionSerializationTests(ProgramState program)
        {
            this.program = program;
        }

        [Fact]
        public void EntryRoundTripsWithItsSettingsAndItsSubConnectionsRelinked()
        {
            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = "A\\B;C", HostFull = "web1:3390" };
            rdp.HostUserName = "ann";
            rdp.MetaInformation.Keywords = "prod";
            rdp.AddChild(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "console", Host = "web1" });

            string xml = SerializationManager.SaveObjectToString(rdp);
            var loaded = SerializationManager.LoadObjectFromString<Connection>(xml);

            Assert.Equal(rdp.ID, loaded.ID);
            Assert.Equal(new[] { "A\\B", "C" }, loaded.Groups);
            Assert.Equal("web1:3390", loaded.HostWithPort);
            Assert.Equal("ann", loaded.RDP.UserName);
            Assert.Equal("prod", loaded.MetaInformation.Keywords);
            Connection child = Assert.Single(loaded.Children);
            Assert.Same(loaded, child.Parent);
            Assert.Equal(ConnectionType.SSHShell, child.ConnectionType);
        }

        [Fact]
        public void TextThatIsNotAnEntryIsRefusedOrSkipped()
        {
            Assert.False(SerializationManager.IsXml("not xml"));
            Assert.Null(SerializationManager.LoadObjectFromString<Connection>("<Connection><ID>x", silent: true));

            bool ok;
            var entries = SerializationManager.LoadObjectFromString<Connection>(new[] { SerializationManager.SaveObjectToString(new Connection()), "<broken" }, out ok, true);
            Assert.False(ok);
            Assert.Single(entries);
        }

        // File > Export (selection, all entries) writes a file that File > Import entries brings back into the selected folder.
        [Fact]
        public void ExportedEntriesComeBackWithTheirSettingsWhenImported()
        {
            string folder = "Exported" + Guid.NewGuid().ToString("N");
            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = folder, HostFull = "web1:3390" };
            rdp.HostUserName = "ann";
            ProgramState.Add(rdp);
            ProgramState.Answers["get_CurrentConnectionsWithGroups"] = new[] { rdp };
            try
            {
                foreach (bool all in new[] { false, true })
                {
                    string file = Path.Combine(program.Folder, all + ".rdm");
                    ProgramState.Answers["ShowSavePanel"] = file;
                    if (all)
                        ActionManager.ExportAllConnections(false);
                    else
                        ActionStateManager.ExportSelectionState.Command(UIManager.FrmMain);
                    ProgramState.Answers["ShowOpenPanel"] = new[] { file };
                    ProgramState.Answers["get_CurrentGroup"] = "Imported" + all;
                    ActionStateManager.ImportConnectionState.Command(UIManager.FrmMain);
                    ConnectionManager.RefreshConnections(); // what the main window's refresh view does

                    Connection imported = ConnectionManager.Connections.Single(c => c.Group == "Imported" + all + "\\" + folder);
                    Assert.Equal("web1:3390", imported.HostWithPort);
                    Assert.Equal("ann", imported.HostUserName);
                }
            }
            finally
            {
                new[] { "get_CurrentConnectionsWithGroups", "ShowSavePanel", "ShowOpenPanel", "get_CurrentGroup" }.ToList().ForEach(k => ProgramState.Answers.Remove(k));
            }
        }
    }
}

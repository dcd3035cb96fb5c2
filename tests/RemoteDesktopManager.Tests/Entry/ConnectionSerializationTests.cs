/*
 * Checks how entries turn into text and back. There are direct round trips through
 * SerializationManager, rejection of broken XML, and a CSV import mapped by column names. The last
 * test runs the real export and import commands. ProgramState.Answers supplies results keyed by
 * member name: the selected entries, the save and open paths, the current group and the master
 * key. AnswerWindows fills in the export mode dialog. Exported files go into the fixture's Folder.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using RemoteDesktopManager.Tests.Program;
using Xunit;
using SelectExportModeWindow = Client.Windows.SelectExportModeWindow;

namespace RemoteDesktopManager.Tests.Entry
{
    /// <summary>The XML that data sources, import and export store an entry as.</summary>
    [Collection("Program")]
    public class ConnectionSerializationTests
    {
        /// <summary>
        /// Supplies Folder, the directory where the exported files are written.
        /// </summary>
        private readonly ProgramState program;

        public ConnectionSerializationTests(ProgramState program)
        {
            this.program = program;
        }

        [Fact]
        public void EntryRoundTripsWithItsSettingsAndItsSubConnectionsRelinked()
        {
            // A semicolon in Group holds two group paths, and HostFull gives host and port
            // together.
            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = "A\\B;C", HostFull = "web1:3390" };
            rdp.HostUserName = "ann";
            rdp.MetaInformation.Keywords = "prod";
            rdp.AddChild(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "console", Host = "web1" });

            string xml = SerializationManager.SaveObjectToString(rdp);
            var loaded = SerializationManager.LoadObjectFromString<Connection>(xml);

            Assert.Equal(rdp.ID, loaded.ID);
            // The group text splits only at the semicolon; the backslash stays inside the first
            // path.
            Assert.Equal(new[] { "A\\B", "C" }, loaded.Groups);
            Assert.Equal("web1:3390", loaded.HostWithPort);
            // HostUserName set on an RDP entry reads back as RDP.UserName after loading.
            Assert.Equal("ann", loaded.RDP.UserName);
            Assert.Equal("prod", loaded.MetaInformation.Keywords);
            Connection child = Assert.Single(loaded.Children);
            // After loading, the child's Parent is the loaded entry itself.
            Assert.Same(loaded, child.Parent);
            Assert.Equal(ConnectionType.SSHShell, child.ConnectionType);
        }

        [Fact]
        public void TextThatIsNotAnEntryIsRefusedOrSkipped()
        {
            Assert.False(SerializationManager.IsXml("not xml"));
            // Truncated XML loaded with silent set to true gives null.
            Assert.Null(SerializationManager.LoadObjectFromString<Connection>("<Connection><ID>x", silent: true));

            bool ok;
            // One valid and one broken string: ok comes back false, yet the valid entry is still
            // returned, so exactly one is loaded.
            var entries = SerializationManager.LoadObjectFromString<Connection>(new[] { SerializationManager.SaveObjectToString(new Connection()), "<broken" }, out ok, true);
            Assert.False(ok);
            Assert.Single(entries);
        }

        [Fact]
        public void CsvLinesBecomeWebDataEntriesWithTheirUserNameAndPort()
        {
            // The header names the columns, and each mapping refers to one as $column$. With the
            // DataEntry type, user goes to WebUserName, and the port text 8443 becomes the number
            // HostPort.
            var settings = new CsvImportManager.CsvImportSettings
            {
                ConnectionType = GenericCsvImportMode.DataEntry,
                Delimiter = ",",
                HasHeader = true,
                CsvPasteValue = "name,user,port\nweb1,ann,8443",
                ImportMappings = new[]
                {
                    new CsvImportManager.CsvImportMapping { ImportProperty = ImportProperty.Name, MappingField = "$name$" },
                    new CsvImportManager.CsvImportMapping { ImportProperty = ImportProperty.Username, MappingField = "$user$" },
                    new CsvImportManager.CsvImportMapping { ImportProperty = ImportProperty.Port, MappingField = "$port$" }
                }
            };

            Connection entry = Assert.Single(CsvImportManager.Import(settings).Connections);
            Assert.Equal("web1", entry.Name);
            Assert.Equal("ann", entry.DataEntry.WebUserName);
            Assert.Equal(8443, entry.HostPort);
        }

        // File > Export (selection, all entries, XML) asks whether to include the credentials and a master key (Cancel
        // writes nothing), and writes a file that File > Import entries brings back into the selected folder, asking
        // for the key of a protected file.
        [Fact]
        public void ExportedEntriesComeBackWithTheirSettingsWhenImported()
        {
            // A unique folder name, so both the text search and the imported group paths only
            // match this test's entries.
            string folder = "Exported" + Guid.NewGuid().ToString("N");
            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = folder, HostFull = "web1:3390" };
            rdp.HostUserName = "ann";
            rdp.HostPassword = "pw-ann-9";
            Connection credential = ProgramState.Credential("bob", "pw-bob-7");
            credential.Group = folder;
            ProgramState.Add(rdp, credential);
            // The export-selection command takes these two entries as the current selection.
            ProgramState.Answers["get_CurrentConnectionsWithGroups"] = new[] { rdp, credential };
            try
            {
                ProgramState.Calls.Clear();
                // Cancel in the mode dialog comes first. No ShowSavePanel call afterwards means no
                // file was asked for.
                ProgramState.AnswerWindows(window => (window as SelectExportModeWindow)?.Respond(Gtk.ResponseType.Cancel), () => ActionStateManager.ExportSelectionState.Command(UIManager.FrmMain));
                Assert.DoesNotContain(ProgramState.Calls, c => c.MethodName == "ShowSavePanel");

                // Each case gives a file name, whether to include credentials, a master key (empty
                // means none) and the command to run.
                var exports = new (string File, bool Credentials, string Key, Action Export)[]
                {
                    ("selection.rdm", true, "key-42", () => ActionStateManager.ExportSelectionState.Command(UIManager.FrmMain)),
                    ("all.rdm", false, "", () => ActionManager.ExportAllConnections(false)),
                    ("selection.xml", false, "key-43", () => ActionStateManager.ExportSelectionXmlState.Command(UIManager.FrmMain)),
                };
                foreach (var export in exports)
                {
                    string file = Path.Combine(program.Folder, export.File);
                    ProgramState.Answers["ShowSavePanel"] = file;
                    ProgramState.AnswerWindows(window =>
                    {
                        if (window is SelectExportModeWindow dialog)
                        {
                            ProgramState.Field<Gtk.CheckButton>(dialog, "chkIncludeCredentials").Active = export.Credentials;
                            // The master key box is ticked only when the case has a key.
                            ProgramState.Field<Gtk.CheckButton>(dialog, "chkUseMasterKey").Active = export.Key.Length > 0;
                            ProgramState.Field<Gtk.Entry>(dialog, "txtMasterKey").Text = export.Key;
                            dialog.Respond(Gtk.ResponseType.Ok);
                        }
                    }, export.Export);
                    string text = File.ReadAllText(file);
                    // A keyed export hides the folder name, while an unkeyed one shows it. For
                    // example, all.rdm has an empty key, so its text must contain the folder.
                    Assert.Equal(export.Key.Length == 0, text.Contains(folder));
                    Assert.DoesNotContain("pw-", text); // each export either leaves the credentials out or is encrypted

                    // The key given whenever an imported file asks for one; for unkeyed files it
                    // is empty.
                    ProgramState.Answers["ShowXmlMasteyKeyLogin"] = new KeyAnswer { MasterKey = export.Key };
                    ProgramState.Answers["ShowOpenPanel"] = new[] { file };
                    // Imports go into this group, which is unique per file so each round's entries
                    // can be found apart.
                    ProgramState.Answers["get_CurrentGroup"] = "Imported" + export.File;
                    ActionStateManager.ImportConnectionState.Command(UIManager.FrmMain);
                    ConnectionManager.RefreshConnections(); // what the main window's refresh view does

                    // Imported entries keep their folder under the current group, for example
                    // "Importedall.rdm" plus a backslash and the exported folder name.
                    Connection[] imported = ConnectionManager.Connections.Where(c => c.Group == "Imported" + export.File + "\\" + folder).ToArray();
                    Connection session = imported.Single(c => c.ConnectionType == ConnectionType.RDPConfigured);
                    Assert.Equal("web1:3390", session.HostWithPort);
                    // Without credentials, user name and passwords all come back empty after
                    // import.
                    Assert.Equal(export.Credentials ? "ann" : string.Empty, session.HostUserName);
                    Assert.Equal(export.Credentials ? "pw-ann-9" : string.Empty, session.HostPassword);
                    Assert.Equal(export.Credentials ? "pw-bob-7" : string.Empty, imported.Single(c => c.ConnectionType == ConnectionType.Credential).Credentials.Password);
                }
            }
            finally
            {
                // The answers are removed so later tests see the default behaviour again.
                new[] { "get_CurrentConnectionsWithGroups", "ShowSavePanel", "ShowOpenPanel", "get_CurrentGroup", "ShowXmlMasteyKeyLogin" }.ToList().ForEach(k => ProgramState.Answers.Remove(k));
            }
        }


        /// <summary>
        /// Always gives the current export's key and never reports a cancel.
        /// </summary>
        private sealed class KeyAnswer : IXmlMasterKeyLoginResult
        {
            public bool Canceled => false;

            public string MasterKey { get; set; }
        }
    }
}

using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.DataSources
{
    /// <summary>The database data sources: SQLite (the local one) and MySQL/MariaDB.</summary>
    [Collection("Program")]
    public class DatabaseDataSourceTests
    {
        /// <summary>
        /// Kept for its Folder, under which each test places its databases.
        /// </summary>
        private readonly ProgramState program;

        public DatabaseDataSourceTests(ProgramState program)
        {
            this.program = program;
        }

        /// <summary>Saves, reads, updates and deletes an entry with a sub connection; the data source must be initialized.</summary>
        private static void SaveLoadUpdateDelete(DatabaseConnectionDataSource dataSource)
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = "Site", Host = "web1" };
            // A child entry, so the round trip also checks the link between parent and child.
            entry.AddChild(new Connection { ConnectionType = ConnectionType.Putty, Name = "console" });

            Assert.True(dataSource.SaveConnection(entry));
            Connection loaded = dataSource.GetConnections().Single(c => c.ID == entry.ID);
            Assert.Equal("web1", loaded.Host);
            // Same: the loaded child's Parent must be the loaded entry instance itself.
            Assert.Same(loaded, loaded.Children.Single().Parent);

            loaded.Host = "web2";
            Assert.True(dataSource.SaveConnection(loaded));
            Assert.Equal("web2", dataSource.GetConnections().Single(c => c.ID == entry.ID).Host);

            Assert.True(dataSource.DeleteConnection(loaded));
            Assert.DoesNotContain(dataSource.GetConnections(), c => c.ID == entry.ID);
            // Deleting an entry that is already gone must report false.
            Assert.False(dataSource.DeleteConnection(loaded));
        }

        [Fact]
        public void SQLiteCreatesItsDatabaseAndKeepsEntries()
        {
            // The "new" subfolder is not created by the test, so Initialize must create both it
            // and the file.
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(program.Folder, "new", "Test.db") };

            Assert.True(dataSource.Initialize());
            Assert.True(File.Exists(dataSource.Database));
            // A freshly created database must already be at the current schema.
            Assert.False(dataSource.Upgrader.NeedUpgrade);

            SaveLoadUpdateDelete(dataSource);
        }

        [Fact]
        public void LogBackupKeepsTheAdministrationLogsThatAreDeleted()
        {
            // A file of its own, apart from the database of the other SQLite test.
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(program.Folder, "logs", "Test.db") };
            Assert.True(dataSource.Initialize());
            // A unique name, so the backup check can't match a log written by another run.
            string name = "admin-" + Guid.NewGuid();
            dataSource.Log.LogAdministrationAudit(new LogAdministrationAuditInfo(dataSource.ID.ToString(), ConnectionLogMessage.Create, name, "added"));
            var filter = new DeleteConnectionLogFilter { IncludeAdministrationLogs = true };
            string backup = Path.Combine(program.Folder, "logs", "backup.xml");

            // The backup is taken before the delete; finding the name afterwards proves the
            // deleted audit entry reached the file.
            Assert.True(dataSource.Log.BackupLogs(filter, backup));
            Assert.True(dataSource.Log.DeleteLogs(filter));
            Assert.Contains(name, File.ReadAllText(backup));
        }

        [Fact]
        public void EntriesAddedEditedAndDeletedInTheProgramReachTheLocalDatabase()
        {
            BaseConnectionDataSource dataSource = ConnectionManager.DataSource;
            var entry = ProgramState.Add(new Connection { ConnectionType = ConnectionType.Putty, Name = "ssh-" + Guid.NewGuid(), Host = "h1" })[0];

            // The edit goes on the result of Clone rather than the found instance, so the check
            // depends on SaveConnection writing it.
            Connection edited = ConnectionManager.FindConnection(entry.ID).Clone();
            edited.Host = "h2";
            ConnectionManager.SaveConnection(dataSource, edited);
            Assert.Equal("h2", dataSource.GetConnections().Single(c => c.ID == entry.ID).Host);

            Assert.True(ConnectionManager.DeleteConnection(dataSource, ConnectionManager.FindConnection(entry.ID)));
            Assert.DoesNotContain(dataSource.GetConnections(), c => c.ID == entry.ID);
            // Deleting also takes the entry out of the program's in-memory list.
            Assert.Null(ConnectionManager.FindConnection(entry.ID));
        }

        [Fact]
        public void MariaDBDatabaseIsCreatedAndKeepsEntries()
        {
            // Expects "host:port" with exactly one colon.
            string[] server = MariaDBServer().Split(':');
            var account = new MySQLConnectionDataSource { Host = server[0], Port = int.Parse(server[1]), User = "rdm", Password = "rdm" };
            // Taken before the data source gets a database, so it reaches the server itself.
            // Creating and dropping the schema go through it.
            string serverConnection = account.MySqlConnectionString;
            var dataSource = new MySQLConnectionDataSource();
            account.Assign(dataSource);
            // "rdmtests_" plus 8 hex digits, so runs sharing a server don't collide.
            dataSource.Database = "rdmtests_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // As the data source window's "Create database" does.
                Assert.False(MySQLHelper.SchemaExists(dataSource.Database, serverConnection));
                MySQLHelper.CreateSchema(dataSource.Database, serverConnection);
                // The init script, then Upgrade(true), brings the empty schema to the current
                // version.
                MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, serverConnection);
                Assert.True(dataSource.Upgrader.Upgrade(true));
                Assert.Null(MySQLHelper.TestSchemaConnection(dataSource.MySqlConnectionString));

                Assert.True(dataSource.Initialize());
                SaveLoadUpdateDelete(dataSource);
            }
            finally
            {
                // In finally so a failed test leaves no schema behind; IF EXISTS covers a failure
                // before CreateSchema.
                MySQLHelper.ExecuteNonQuery("DROP DATABASE IF EXISTS " + dataSource.Database, serverConnection);
            }
        }

        // The advanced settings window gives back a value that holds an equals sign as it was.
        [Fact]
        public void AdvancedSettingWithAnEqualsSignInItsValueIsKept()
        {
            global::RemoteDesktopManager.Tests.Client.LayoutTests.Display.Ensure();
            global::RemoteDesktopManager.Tests.Client.LayoutTests.GtkInit.Ensure();
            // Only the first "=" separates the name from its value. The getter gives lines back
            // ending in Environment.NewLine, which is why "\n" is compared with it.
            var window = new global::Client.Windows.DatabaseAdvancedSettingsWindow(new[] { "Option" }) { AdvancedSettings = "Option=a=b\n" };

            Assert.Equal("Option=a=b" + Environment.NewLine, window.AdvancedSettings);
            window.Destroy();
        }

        /// <summary>"host:port" of the MariaDB server that .ci/run starts, else of the one .ci/mariadb starts (or reuses) now.</summary>
        private static string MariaDBServer([CallerFilePath] string sourceFile = "")
        {
            // When set, the variable is used and no script is run.
            string server = Environment.GetEnvironmentVariable("RDM_TEST_MARIADB");
            if (!string.IsNullOrEmpty(server))
            {
                return server;
            }

            // Built from the source file's path, three folders up from DataSources, so it works
            // wherever the tests are built and run.
            string script = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "..", ".ci", "mariadb"));
            // The path is quoted so spaces in it survive. The script prints the server address.
            using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                // All output is read before WaitForExit, so a full pipe can't leave the two
                // processes waiting on each other.
                server = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, "No MariaDB server (install Debian's mariadb-server): " + script);
                return server;
            }
        }
    }
}

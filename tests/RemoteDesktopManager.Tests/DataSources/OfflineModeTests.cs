using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.DataSources
{
    [Collection("Program")]
    public class OfflineModeTests
    {
        public OfflineModeTests(ProgramState program)
        {
        }

        /// <summary>
        /// The method is private, so it is reached through reflection. CallerFilePath is not filled
        /// in a reflective call, so this file's path is passed on; it lies in the same folder, so
        /// the script path comes out the same.
        /// </summary>
        private static string MariaDBServer([CallerFilePath] string file = "") =>
            (string)typeof(DatabaseDataSourceTests).GetMethod("MariaDBServer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { file });

        [Fact]
        public void GoingOfflineOnAnUnreachableMariaDBShowsTheCachedEntries()
        {
            string[] server = MariaDBServer().Split(':');
            var dataSource = new MySQLConnectionDataSource { Host = server[0], Port = int.Parse(server[1]), User = "rdm", Password = "rdm", Database = "rdmtests_" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            // Without a database, and its port is never changed, so the schema can still be
            // dropped after dataSource's port is broken.
            var account = new MySQLConnectionDataSource { Host = server[0], Port = int.Parse(server[1]), User = "rdm", Password = "rdm" };
            // Kept so finally can make the local data source current again.
            BaseConnectionDataSource local = ConnectionManager.DataSource;
            try
            {
                MySQLHelper.CreateSchema(dataSource.Database, account.MySqlConnectionString);
                MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, account.MySqlConnectionString);
                Assert.True(dataSource.Upgrader.Upgrade(true));
                var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "cached" };
                Assert.True(dataSource.SaveConnection(entry));
                ConnectionManager.DataSource = dataSource;
                // Loaded while the server can still be reached, so the entry is among those that
                // offline mode shows.
                ConnectionManager.RefreshConnections();

                // Nothing is expected to listen on port 1, so the next connection fails.
                dataSource.Port = 1;
                // Cleared so the next refresh connects again instead of reusing what is loaded.
                ConnectionManager.ClearLoadedDataSource();
                // Accepts the confirmation that the failed refresh asks for, which takes the data
                // source offline.
                ProgramState.Answers["ShowConfirmationMessage"] = true;
                ConnectionManager.RefreshConnections();
                Assert.True(OfflineManager.IsOffline);

                // The main window's refresh after going offline: it refills the tree only when told of new entries.
                Assert.True(ConnectionManager.RefreshConnections());
                Assert.Contains(ConnectionManager.Connections, c => c.ID == entry.ID);
            }
            finally
            {
                ProgramState.Answers.Remove("ShowConfirmationMessage");
                // Back online before the switch and refresh, so the local data source loads
                // normally.
                dataSource.IsOffline = false;
                ConnectionManager.DataSource = local;
                ConnectionManager.RefreshConnections();
                MySQLHelper.ExecuteNonQuery("DROP DATABASE IF EXISTS " + dataSource.Database, account.MySqlConnectionString);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Creates and upgrades the schema of a database data source: script i brings the database from version i to
    /// i + 1; DatabaseInfo.DatabaseVersion holds the version reached.
    /// </summary>
    public partial class DatabaseUpdater
    {
        private readonly DatabaseConnectionDataSource dataSource;

        public DatabaseUpdater(DatabaseConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        /// <summary>The data source's scripts, read each time (they may name the database, which can change).</summary>
        private IList<string> scripts => dataSource.Scripts ?? new List<string>();

        /// <summary>The version the database is at (0 when it has no schema yet).</summary>
        public int DatabaseVersion => dataSource.GetSchemaVersion();

        /// <summary>The version this program's scripts lead to.</summary>
        public int LatestVersion => scripts.Count;

        public bool NeedUpgrade => DatabaseVersion < LatestVersion;

        public string DBScriptInit => scripts.Count == 0 ? string.Empty : scripts[0];

        /// <summary>All scripts from an empty database to the latest version, as one text.</summary>
        public string DBScriptFullUpgrade
        {
            get
            {
                var text = new StringBuilder();
                for (int i = 0; i < scripts.Count; i++)
                {
                    text.AppendLine("-- version " + (i + 1));
                    text.AppendLine(scripts[i].TrimEnd());
                    text.AppendLine();
                }

                return text.ToString();
            }
        }

        /// <summary>Runs the scripts the database still needs; false when one fails (unless not silent, then it throws).</summary>
        public bool Upgrade(bool silent, Action<string> progress = null)
        {
            int version = DatabaseVersion;
            try
            {
                for (int i = version; i < scripts.Count; i++)
                {
                    progress?.Invoke(string.Format("Upgrading the database to version {0}", i + 1));
                    dataSource.ExecuteScript(scripts[i]);
                    dataSource.ExecuteNonQuery("UPDATE DatabaseInfo SET DatabaseVersion = @Version", dataSource.CreateParameter("@Version", i + 1));
                }

                return true;
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    throw;
                }

                Managers.LogManager.LogError(ex);
                return false;
            }
        }
    }
}

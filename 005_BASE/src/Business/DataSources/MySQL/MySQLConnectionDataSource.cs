/*
 * Describes a MySQL or MariaDB data source by host, port and schema, and turns these into a
 * MySqlConnector connection string that ConnectionString hands to the shared database code. The
 * same settings build the connections through CreateDbConnection and the table-creation script
 * given to the base as UpgradeScripts. GetDatabases lists the schemas of a server from a
 * connection string it is given. Assign copies the MySQL-only fields onto another instance after
 * the base fields, and the factory methods pick the MySQL handbook, log and security parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Xml.Serialization;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source in a MySQL (or MariaDB) schema, reached through MySqlConnector. The schema's tables are the
    /// same as the other database data sources'.
    /// </summary>
    [Serializable]
    public class MySQLConnectionDataSource : DatabaseConnectionDataSource
    {
        public MySQLConnectionDataSource()
        {
            Host = string.Empty;
            Port = 3306;
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Server;

        public override DataSourceType DataSourceType => DataSourceType.MySQL;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Enterprise;

        public override string SvgName => "MySQL";

        public override string TypeName => "MySQL";

        [DefaultValue("")]
        public string Host { get; set; }

        [DefaultValue(3306)]
        public int Port { get; set; }

        [XmlIgnore]
        public override string ConnectionString => MySqlConnectionString;

        /// <summary>Connection string of the schema (or of the server alone when Database is empty).</summary>
        [XmlIgnore]
        public string MySqlConnectionString
        {
            get
            {
                // Zero or negative settings fall back to defaults: Port 0 becomes 3306, Timeout 0
                // a 15-second connect timeout, and CommandTimeout 0 a 30-second command timeout. A
                // null host, user or password becomes an empty string.
                var builder = new MySqlConnectionStringBuilder
                {
                    Server = Host ?? string.Empty,
                    Port = (uint)(Port > 0 ? Port : 3306),
                    UserID = User ?? string.Empty,
                    Password = Password ?? string.Empty,
                    ConnectionTimeout = (uint)(Timeout > 0 ? Timeout : 15),
                    DefaultCommandTimeout = (uint)(CommandTimeout > 0 ? CommandTimeout : 30),
                    SslMode = MySqlSslMode.Preferred,
                    AllowUserVariables = true,
                };

                // Without a schema name, the string carries no Database key and opens the server
                // alone.
                if (!string.IsNullOrEmpty(Database))
                {
                    builder.Database = Database;
                }

                string text = builder.ConnectionString;
                // Advanced parameters are appended after the built keys, trimmed of outer spaces
                // and semicolons: " ;SslMode=Required; " is added as ";SslMode=Required".
                if (!string.IsNullOrWhiteSpace(AdvancedParameters))
                {
                    text += ";" + AdvancedParameters.Trim().Trim(';');
                }

                return text;
            }
        }

        public override string Description => string.Format("{0}:{1}/{2}", Host, Port, Database);

        /// <summary>
        /// A new list is built on each read, so the script always names the current Database.
        /// </summary>
        [XmlIgnore]
        protected override IList<string> UpgradeScripts => new List<string> { MySQLSchema.InitScript(Database) };

        /// <summary>The schemas of the server (column SCHEMA_NAME); null when the server cannot be read.</summary>
        public static DataTable GetDatabases(string connectionString)
        {
            try
            {
                // Fill opens and closes the connection itself. The system schemas are filtered out
                // and the rest are sorted by name. Any failure is logged and gives null, not an
                // empty table.
                using (var connection = new MySqlConnection(connectionString))
                using (var adapter = new MySqlDataAdapter("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME NOT IN ('information_schema', 'mysql', 'performance_schema', 'sys') ORDER BY SCHEMA_NAME", connection))
                {
                    var table = new DataTable("Databases");
                    adapter.Fill(table);
                    return table;
                }
            }
            catch (Exception ex)
            {
                Managers.LogManager.LogError(ex);
                return null;
            }
        }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            // Values flow from this instance to the argument. Host and port are copied only when
            // the target is also a MySQL data source.
            if (dataSource is MySQLConnectionDataSource mySql)
            {
                mySql.Host = Host;
                mySql.Port = Port;
            }
        }

        public override DbConnection CreateDbConnection(string connectionString)
        {
            // A null argument means this data source's own connection string.
            return new MySqlConnection(connectionString ?? ConnectionString);
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new MySQLHandbookSubDataSource();
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new DatabaseAttachmentSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new MySQLLogSubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new MySQLSecuritySubDataSource();
        }
    }
}

/*
 * Describes a SQL Server or Azure SQL data source and builds its SqlClient connection string,
 * which the shared database code reads through ConnectionString. The string uses one of three
 * logins: a separate database login whose password is stored encrypted, Windows integrated
 * security, or the data source user, with a session password taking the place of the saved one.
 * The class also holds the table-creation script given to the base as UpgradeScripts. It lists a
 * server's databases, tests a connection, writes create-database choices into the data source
 * settings, and picks the attachment, handbook and log parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source in a Microsoft SQL Server (or Azure SQL) database, through System.Data.SqlClient. Same tables
    /// as the other database data sources.
    /// </summary>
    [Serializable]
    public class SQLServerConnectionDataSource : DatabaseConnectionDataSource
    {
        /// <summary>
        /// The key under which the database login password is encrypted into SafeDBLoginPassword
        /// and decrypted back.
        /// </summary>
        private const string LoginPasswordKey = "{SQLSERVER-LOGIN-KEY}";

        /// <summary>While above 0, connection errors are not retried (set by ResilientDatabaseConnectionHandlingDisabler).</summary>
        public static int DisableResilientDatabaseConnectionHandling;

        public SQLServerConnectionDataSource()
            : this(false)
        {
        }

        /// <summary>
        /// The flag decides the names and icon shown, the sub type value, and whether the
        /// connection is encrypted. The parameterless constructor gives plain SQL Server.
        /// </summary>
        public SQLServerConnectionDataSource(bool sqlAzure)
        {
            SqlAzure = sqlAzure;
            Server = string.Empty;
            DBLoginUserName = string.Empty;
            SafeDBLoginPassword = string.Empty;
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Server;

        public override DataSourceType DataSourceType => DataSourceType.SQLServer;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Enterprise;

        /// <summary>
        /// Azure and plain SQL Server share this class; they differ by these values and by
        /// encryption.
        /// </summary>
        public override string SvgName => SqlAzure ? "SQLAzure" : "SQLServer";

        public override string TypeName => SqlAzure ? "Microsoft Azure SQL" : "Microsoft SQL Server";

        public override string SubTypeValue => SqlAzure ? "SqlAzure" : string.Empty;

        [DefaultValue(false)]
        public bool AllowBetaDatabaseUpgrade { get; set; }

        /// <summary>A password typed for this session (tests, create database) that takes the place of the saved one.</summary>
        [XmlIgnore]
        public SecureString ConnectionPassword { get; set; }

        [XmlIgnore]
        public string DBLoginPassword
        {
            // DBLoginPassword is the plain view of SafeDBLoginPassword, which is what gets
            // serialized. An empty stored value reads as empty, and an empty value stores as
            // empty, so nothing is encrypted when there is no password.
            get => string.IsNullOrEmpty(SafeDBLoginPassword) ? string.Empty : EncryptionManager.DecryptBasic(SafeDBLoginPassword, LoginPasswordKey);
            set => SafeDBLoginPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, LoginPasswordKey);
        }

        [DefaultValue("")]
        public string DBLoginUserName { get; set; }

        [DefaultValue("")]
        public string SafeDBLoginPassword { get; set; }

        /// <summary>True when the data source is used by a Remote Desktop Manager Server (never for this program).</summary>
        [XmlIgnore]
        public bool IsRDMSMode => false;

        public SqlServerLoginMode LoginMode { get; set; }

        [DefaultValue("")]
        public string Server { get; set; }

        /// <summary>Upgrades run without asking (creating a database).</summary>
        [XmlIgnore]
        public bool SilentUpdate { get; set; }

        [DefaultValue(false)]
        public bool SqlAzure { get; set; }

        /// <summary>
        /// Takes effect only when DBLoginUserName is also filled.
        /// </summary>
        [DefaultValue(false)]
        public bool UseDBLogin { get; set; }

        [XmlIgnore]
        public override string ConnectionString => SqlServerConnectionString;

        [XmlIgnore]
        public string SqlServerConnectionString
        {
            get
            {
                // Encryption is requested only for Azure. The connect timeout falls back to 15
                // seconds when Timeout is zero or less.
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = Server ?? string.Empty,
                    ConnectTimeout = Timeout > 0 ? Timeout : 15,
                    ApplicationName = "Remote Desktop Manager",
                    Encrypt = SqlAzure,
                };

                if (!string.IsNullOrEmpty(Database))
                {
                    builder.InitialCatalog = Database;
                }

                // The login is chosen in this order: the database login when it is turned on and
                // has a user name, else integrated security, else the data source user. For
                // example, UseDBLogin true with an empty DBLoginUserName and IntegratedSecurity
                // false falls through to User and Password.
                if (UseDBLogin && !string.IsNullOrEmpty(DBLoginUserName))
                {
                    builder.UserID = DBLoginUserName;
                    builder.Password = DBLoginPassword;
                }
                else if (IntegratedSecurity)
                {
                    builder.IntegratedSecurity = true;
                }
                else
                {
                    builder.UserID = User ?? string.Empty;
                    // A password typed for the session wins over the saved Password.
                    builder.Password = ConnectionPassword != null ? ConnectionPassword.FromSecureString() : Password;
                }

                string text = builder.ConnectionString;
                // Advanced parameters are appended after the built keys, with outer spaces and
                // semicolons trimmed, so " ;Encrypt=True; " is added as ";Encrypt=True".
                if (!string.IsNullOrWhiteSpace(AdvancedParameters))
                {
                    text += ";" + AdvancedParameters.Trim().Trim(';');
                }

                return text;
            }
        }

        /// <summary>
        /// Shows as server\database, for example sql01\Vault.
        /// </summary>
        public override string Description => string.Format("{0}\\{1}", Server, Database);

        [XmlIgnore]
        protected override IList<string> UpgradeScripts => Scripts;

        /// <summary>
        /// The whole script is one string. Each table is created only when OBJECT_ID finds no
        /// object of that name, and DatabaseInfo gets its single row only while empty, so running
        /// the script again changes nothing. Ids are UNIQUEIDENTIFIER here, matching ToDbId, which
        /// hands the Guid over unchanged.
        /// </summary>
        private static readonly IList<string> Scripts = new List<string>
        {
            "IF OBJECT_ID('DatabaseInfo') IS NULL CREATE TABLE DatabaseInfo (DatabaseVersion INT NOT NULL DEFAULT 0, DBID NVARCHAR(64) NULL, Settings NVARCHAR(MAX) NULL);\n" +
            "IF NOT EXISTS (SELECT 1 FROM DatabaseInfo) INSERT INTO DatabaseInfo (DatabaseVersion, DBID) VALUES (1, CONVERT(NVARCHAR(64), NEWID()));\n" +
            "IF OBJECT_ID('Connections') IS NULL CREATE TABLE Connections (ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, RepositoryID UNIQUEIDENTIFIER NULL, Name NVARCHAR(255) NULL, " +
            "GroupName NVARCHAR(1024) NULL, ConnectionType INT NOT NULL DEFAULT 0, SecurityGroup UNIQUEIDENTIFIER NULL, Data NVARCHAR(MAX) NOT NULL, CreationDate DATETIME2 NULL, " +
            "CreationUsername NVARCHAR(255) NULL, ModifiedDate DATETIME2 NULL, ModifiedUsername NVARCHAR(255) NULL, INDEX IX_Connections_RepositoryID (RepositoryID));\n" +
            "IF OBJECT_ID('ConnectionHistory') IS NULL CREATE TABLE ConnectionHistory (ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY, ConnectionID UNIQUEIDENTIFIER NOT NULL, RepositoryID UNIQUEIDENTIFIER NULL, " +
            "Name NVARCHAR(255) NULL, GroupName NVARCHAR(1024) NULL, ConnectionType INT NULL, Data NVARCHAR(MAX) NULL, HistoryType NVARCHAR(1) NULL, ModifiedDate DATETIME2 NULL, " +
            "ModifiedUsername NVARCHAR(255) NULL, INDEX IX_ConnectionHistory_ConnectionID (ConnectionID));\n" +
            "IF OBJECT_ID('ConnectionLog') IS NULL CREATE TABLE ConnectionLog (ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, LogKind INT NOT NULL DEFAULT 0, ConnectionID UNIQUEIDENTIFIER NULL, " +
            "ConnectionName NVARCHAR(255) NULL, ConnectionTypeName NVARCHAR(255) NULL, GroupName NVARCHAR(1024) NULL, HostName NVARCHAR(255) NULL, RepositoryID UNIQUEIDENTIFIER NULL, " +
            "Message NVARCHAR(MAX) NULL, MessageType INT NULL, Comment NVARCHAR(MAX) NULL, TicketNumber NVARCHAR(255) NULL, Prompt NVARCHAR(MAX) NULL, ClosePrompt NVARCHAR(MAX) NULL, " +
            "Username NVARCHAR(255) NULL, LoggedUserName NVARCHAR(255) NULL, MachineName NVARCHAR(255) NULL, Application NVARCHAR(255) NULL, ConnectionUsername NVARCHAR(255) NULL, " +
            "StartDateTime DATETIME2 NULL, StartDateTimeUTC DATETIME2 NULL, EndDateTime DATETIME2 NULL, EndDateTimeUTC DATETIME2 NULL, IsEmbedded INT NULL, INDEX IX_ConnectionLog_ConnectionID (ConnectionID));\n" +
            "IF OBJECT_ID('Attachment') IS NULL CREATE TABLE Attachment (ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, ConnectionID UNIQUEIDENTIFIER NOT NULL, Title NVARCHAR(255) NULL, " +
            "Filename NVARCHAR(1024) NULL, Size BIGINT NULL, Data VARBINARY(MAX) NULL, IsPrivate INT NOT NULL DEFAULT 0, PrivateSubType NVARCHAR(64) NULL, CreatedBy NVARCHAR(255) NULL, " +
            "ModifiedUsername NVARCHAR(255) NULL, ModifiedLoggedUsername NVARCHAR(255) NULL, CreationDate DATETIME2 NULL, ModifiedDate DATETIME2 NULL, INDEX IX_Attachment_ConnectionID (ConnectionID));\n" +
            "IF OBJECT_ID('Handbook') IS NULL CREATE TABLE Handbook (ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, ConnectionID UNIQUEIDENTIFIER NOT NULL, Name NVARCHAR(255) NULL, " +
            "Data NVARCHAR(MAX) NULL, IsDefault INT NOT NULL DEFAULT 0, SortPriority INT NOT NULL DEFAULT 0, CreationDate DATETIME2 NULL, CreationUsername NVARCHAR(255) NULL, " +
            "ModifiedDate DATETIME2 NULL, ModifiedUsername NVARCHAR(255) NULL);\n" +
            "IF OBJECT_ID('UserSetting') IS NULL CREATE TABLE UserSetting (UserName NVARCHAR(255) NOT NULL, SettingName NVARCHAR(255) NOT NULL, SettingValue NVARCHAR(MAX) NULL, " +
            "PRIMARY KEY (UserName, SettingName));\n",
        };

        /// <summary>The user databases of the server (column "name"); null when the server cannot be read.</summary>
        public static DataTable GetDatabases(string connectionString)
        {
            try
            {
                // Database ids 1 to 4 are the system databases (master, tempdb, model, msdb), so
                // the filter keeps user databases only. Fill opens the connection itself, and
                // failures are logged and give null.
                using (var connection = new SqlConnection(connectionString))
                using (var adapter = new SqlDataAdapter("SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name", connection))
                {
                    var table = new DataTable("Databases");
                    adapter.Fill(table);
                    return table;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return null;
            }
        }

        /// <summary>Opens the database and reads its version: null when it works, else the exception.</summary>
        public static Exception TestDatabaseConnection(string connectionString)
        {
            // Reading DatabaseInfo proves that the tables exist as well as the login. The
            // exception itself is returned, not thrown.
            try
            {
                using (var connection = new SqlConnection(connectionString))
                using (var command = new SqlCommand("SELECT DatabaseVersion FROM DatabaseInfo", connection))
                {
                    connection.Open();
                    command.ExecuteScalar();
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>Writes the choices of the create-database window into the new database's settings.</summary>
        public void ApplyCreateDatabaseSettings(CreateDatabaseSettings settings, string connectionString)
        {
            // Null settings leave the data source settings untouched.
            if (settings == null)
            {
                return;
            }

            // The current settings are read, five values are overwritten, and the whole set is
            // saved, so the other settings keep their values. AllowSubConnection maps to True or
            // False, never to the default state.
            DataSourceSettings dataSourceSettings = GetDataSourceSettings();
            dataSourceSettings.AllowLocalTemplates = settings.AllowLocalTemplates;
            dataSourceSettings.AllowLocalPasswordTemplates = settings.AllowLocalPasswordTemplates;
            dataSourceSettings.AllowSubConnection = settings.AllowSubConnection ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AllowVirtualGroups = settings.AllowVirtualGroups;
            dataSourceSettings.UseLegacySecurity = settings.UseLegacySecurity;
            SaveDataSourceSettings(dataSourceSettings);
        }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            // Values go from this instance to the argument, after the base fields. The session
            // password goes along too, so the copy logs in with the same password.
            if (dataSource is SQLServerConnectionDataSource sqlServer)
            {
                sqlServer.AllowBetaDatabaseUpgrade = AllowBetaDatabaseUpgrade;
                sqlServer.ConnectionPassword = ConnectionPassword;
                sqlServer.DBLoginUserName = DBLoginUserName;
                sqlServer.SafeDBLoginPassword = SafeDBLoginPassword;
                sqlServer.LoginMode = LoginMode;
                sqlServer.Server = Server;
                sqlServer.SqlAzure = SqlAzure;
                sqlServer.UseDBLogin = UseDBLogin;
            }
        }

        public override DbConnection CreateDbConnection(string connectionString)
        {
            // A null argument means this data source's own connection string.
            return new SqlConnection(connectionString ?? ConnectionString);
        }

        /// <summary>Writes the schema script next to the program's logs, for the support to look at.</summary>
        public void SendSchemaToSupport()
        {
            // The file goes to the temp folder under a fixed name, and each call overwrites the
            // previous file. The path is written to the log.
            string file = Path.Combine(Path.GetTempPath(), "RemoteDesktopManager-SQLServer-schema.sql");
            File.WriteAllText(file, Upgrader.DBScriptFullUpgrade);
            LogManager.LogInfo("SQL Server schema written to " + file);
        }

        /// <summary>
        /// Ids go to SqlClient as Guid values, matching the UNIQUEIDENTIFIER columns.
        /// </summary>
        public override object ToDbId(Guid id)
        {
            return id;
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new DatabaseAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            // Handbooks and attachments use the shared database parts, while logs use a SQL Server
            // part.
            return new DatabaseHandbookSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new SQLServerLogSubDataSource();
        }
    }
}

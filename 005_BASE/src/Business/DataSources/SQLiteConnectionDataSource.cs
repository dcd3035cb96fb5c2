/*
 * Keeps the entries in a local SQLite file whose path may start with "~/" or hold environment
 * variables; that path is expanded before it reaches the connection string, the file name and the
 * description. Initialize refuses a missing path or a password the local library cannot apply,
 * creates the folder and file when absent, sets the password on a new file only, and then hands
 * over to the base class. The schema is one idempotent script handed to the base class through
 * UpgradeScripts. Attachments, handbooks and logs are served by database-backed sub data sources.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Mono.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The local data source: a SQLite file (Mono.Data.Sqlite over the system's libsqlite3). The file and its schema
    /// are created on first use.
    /// </summary>
    [Serializable]
    public class SQLiteConnectionDataSource : DatabaseConnectionDataSource
    {
        /// <summary>Characters a database password may not hold (they would break the connection string).</summary>
        public const string ForbiddenCharacters = ";'\"";

        /// <summary>
        /// One script holds the whole schema, and every statement is guarded by IF NOT EXISTS or
        /// WHERE NOT EXISTS, so running it again on an existing file changes nothing and
        /// DatabaseInfo keeps a single row. That row starts at DatabaseVersion 1 with a DBID of 32
        /// lowercase hex characters made from 16 random bytes.
        /// </summary>
        private static readonly IList<string> Scripts = new List<string>
        {
            "CREATE TABLE IF NOT EXISTS DatabaseInfo (DatabaseVersion INTEGER NOT NULL DEFAULT 0, DBID TEXT NULL, Settings TEXT NULL);\n" +
            "INSERT INTO DatabaseInfo (DatabaseVersion, DBID) SELECT 1, lower(hex(randomblob(16))) WHERE NOT EXISTS (SELECT 1 FROM DatabaseInfo);\n" +
            "CREATE TABLE IF NOT EXISTS Connections (ID TEXT NOT NULL PRIMARY KEY, RepositoryID TEXT NULL, Name TEXT NULL, GroupName TEXT NULL, ConnectionType INTEGER NOT NULL DEFAULT 0, " +
            "SecurityGroup TEXT NULL, Data TEXT NOT NULL, CreationDate DATETIME NULL, CreationUsername TEXT NULL, ModifiedDate DATETIME NULL, ModifiedUsername TEXT NULL);\n" +
            "CREATE INDEX IF NOT EXISTS IX_Connections_RepositoryID ON Connections (RepositoryID);\n" +
            "CREATE TABLE IF NOT EXISTS ConnectionHistory (ID INTEGER PRIMARY KEY AUTOINCREMENT, ConnectionID TEXT NOT NULL, RepositoryID TEXT NULL, Name TEXT NULL, GroupName TEXT NULL, " +
            "ConnectionType INTEGER NULL, Data TEXT NULL, HistoryType TEXT NULL, ModifiedDate DATETIME NULL, ModifiedUsername TEXT NULL);\n" +
            "CREATE INDEX IF NOT EXISTS IX_ConnectionHistory_ConnectionID ON ConnectionHistory (ConnectionID);\n" +
            "CREATE TABLE IF NOT EXISTS ConnectionLog (ID TEXT NOT NULL PRIMARY KEY, LogKind INTEGER NOT NULL DEFAULT 0, ConnectionID TEXT NULL, ConnectionName TEXT NULL, ConnectionTypeName TEXT NULL, " +
            "GroupName TEXT NULL, HostName TEXT NULL, RepositoryID TEXT NULL, Message TEXT NULL, MessageType INTEGER NULL, Comment TEXT NULL, TicketNumber TEXT NULL, Prompt TEXT NULL, " +
            "ClosePrompt TEXT NULL, Username TEXT NULL, LoggedUserName TEXT NULL, MachineName TEXT NULL, Application TEXT NULL, ConnectionUsername TEXT NULL, StartDateTime DATETIME NULL, " +
            "StartDateTimeUTC DATETIME NULL, EndDateTime DATETIME NULL, EndDateTimeUTC DATETIME NULL, IsEmbedded INTEGER NULL);\n" +
            "CREATE INDEX IF NOT EXISTS IX_ConnectionLog_ConnectionID ON ConnectionLog (ConnectionID);\n" +
            "CREATE TABLE IF NOT EXISTS Attachment (ID TEXT NOT NULL PRIMARY KEY, ConnectionID TEXT NOT NULL, Title TEXT NULL, Filename TEXT NULL, Size INTEGER NULL, Data BLOB NULL, " +
            "IsPrivate INTEGER NOT NULL DEFAULT 0, PrivateSubType TEXT NULL, CreatedBy TEXT NULL, ModifiedUsername TEXT NULL, ModifiedLoggedUsername TEXT NULL, CreationDate DATETIME NULL, ModifiedDate DATETIME NULL);\n" +
            "CREATE INDEX IF NOT EXISTS IX_Attachment_ConnectionID ON Attachment (ConnectionID);\n" +
            "CREATE TABLE IF NOT EXISTS Handbook (ID TEXT NOT NULL PRIMARY KEY, ConnectionID TEXT NOT NULL, Name TEXT NULL, Data TEXT NULL, IsDefault INTEGER NOT NULL DEFAULT 0, " +
            "SortPriority INTEGER NOT NULL DEFAULT 0, CreationDate DATETIME NULL, CreationUsername TEXT NULL, ModifiedDate DATETIME NULL, ModifiedUsername TEXT NULL);\n" +
            "CREATE TABLE IF NOT EXISTS UserSetting (UserName TEXT NOT NULL, SettingName TEXT NOT NULL, SettingValue TEXT NULL, PRIMARY KEY (UserName, SettingName));\n",
        };

        /// <summary>
        /// Reported as a document-style data source of default usage; backups are both supported
        /// and enabled, while offline mode is not supported.
        /// </summary>
        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Document;

        public override DataSourceType DataSourceType => DataSourceType.SQLite;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Default;

        public override string SvgName => "SQLite";

        public override string TypeName => "SQLite";

        public override bool SupportBackup => true;

        public override bool BackupEnabled => true;

        public override bool SupportOfflineMode => false;

        /// <summary>
        /// Built anew on every read instead of being stored, so it is left out of XML serialization
        /// and always reflects the current path, password and advanced parameters.
        /// </summary>
        [XmlIgnore]
        public override string ConnectionString
        {
            get
            {
                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = DatabasePathExpanded,
                    Version = 3,
                };

                // An empty or null password adds no Password key to the string at all.
                if (!string.IsNullOrEmpty(Password))
                {
                    builder.Password = Password;
                }

                string text = builder.ConnectionString;
                // Extra key/value pairs are appended as typed, after outer blanks and semicolons
                // are trimmed so no empty segment appears; for example " ;Pooling=True; " is added
                // as ";Pooling=True" after the builder's text.
                if (!string.IsNullOrWhiteSpace(AdvancedParameters))
                {
                    text += ";" + AdvancedParameters.Trim().Trim(';');
                }

                return text;
            }
        }

        /// <summary>The database file with environment variables (e.g. %HOME%) expanded.</summary>
        [XmlIgnore]
        public string DatabasePathExpanded => string.IsNullOrEmpty(Database) ? string.Empty : Environment.ExpandEnvironmentVariables(Database.StartsWith("~/", StringComparison.Ordinal)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Database.Substring(2))
            : Database);

        public override string Description => DatabasePathExpanded;

        /// <summary>
        /// The base class receives the schema script above through this property; it is not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        protected override IList<string> UpgradeScripts => Scripts;

        /// <summary>True when the password holds none of the forbidden characters.</summary>
        public static bool ValidatePassword(string password)
        {
            // Null or empty counts as valid, matching ConnectionString, which then adds no
            // password; "pa;ss" fails because of its semicolon.
            return string.IsNullOrEmpty(password) || password.IndexOfAny(ForbiddenCharacters.ToCharArray()) < 0;
        }

        public override DbConnection CreateDbConnection(string connectionString)
        {
            // A null argument falls back to this data source's own ConnectionString; either way
            // the text goes through SQLiteHelper.Normalize before the connection object is made.
            return new SqliteConnection(SQLiteHelper.Normalize(connectionString ?? ConnectionString));
        }

        public override string GetDataSourceFileName()
        {
            // Same expanded path as Description, so callers get "~/" and environment variables
            // already resolved.
            return DatabasePathExpanded;
        }

        /// <summary>Creates the file (and its folder) when missing, then brings its schema to the latest version.</summary>
        public override bool Initialize()
        {
            // The expanded path, e.g. "~/rdm/data.db" becomes the user profile folder combined
            // with "rdm/data.db", and %VAR% tokens are then replaced by their values.
            string fileName = DatabasePathExpanded;
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("The SQLite data source has no database file.");
            }

            // Checked before any folder or file is created, so a password that cannot be applied
            // leaves nothing new on disk; the message names the file.
            if (!string.IsNullOrEmpty(Password) && !SQLiteHelper.IsEncryptionSupported)
            {
                throw new NotSupportedException("The SQLite library of this system cannot encrypt a database: remove the data source's password to open " + fileName + ".");
            }

            if (!File.Exists(fileName))
            {
                // GetFullPath makes a relative name such as "data.db" resolve against the current
                // directory first, so there is always a folder to check; it is created only when
                // it does not exist.
                string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The password is set only right after the file is created; an existing file is
                // opened with ConnectionString as it stands and is not re-keyed here.
                SqliteConnection.CreateFile(fileName);
                SQLiteHelper.SetPassword(ConnectionString);
            }

            // The base class finishes initialization with the file now present, and its result is
            // returned unchanged.
            return base.Initialize();
        }

        /// <summary>
        /// Attachments, handbooks and logs get the database-backed sub data sources; the script
        /// above creates Attachment, Handbook and ConnectionLog tables.
        /// </summary>
        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new DatabaseAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new DatabaseHandbookSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new DatabaseLogSubDataSource();
        }
    }
}

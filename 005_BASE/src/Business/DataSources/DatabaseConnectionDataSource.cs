/*
 * Stores entries and data source settings in a SQL database through plain ADO.NET, leaving engine
 * subclasses to supply the connection string, the DbConnection, the id format and the upgrade
 * scripts. Each Execute helper opens its own connection through OpenConnection and closes it when
 * done, and CreateCommand copies engine-neutral parameters into the provider's own. Saving and
 * deleting an entry first read its stored row, so the former version can go into
 * ConnectionHistory. Initialize runs the DatabaseUpdater when the schema is behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source kept in a SQL database. The schema is the same on every engine (only column types differ):
    /// DatabaseInfo (version, data source settings), Connections (one row per entry, its XML), ConnectionHistory
    /// (former versions), ConnectionLog (activity and administration log), Attachment (files), Handbook (pages),
    /// UserSetting (roaming settings, connection overrides). Each engine gives its scripts and its ADO.NET connection.
    /// </summary>
    public abstract partial class DatabaseConnectionDataSource : BaseConnectionDataSource, IDatabaseConnectionDataSource
    {
        /// <summary>
        /// Fixed key for EncryptionManager's basic encryption of the database password. Changing it
        /// leaves passwords already saved in SafePassword undecryptable.
        /// </summary>
        private const string PasswordKey = "{DATABASE-PASSWORD-KEY}";

        protected DatabaseConnectionDataSource()
        {
            // These defaults match the DefaultValue attributes on the properties, so XmlSerializer
            // leaves unchanged values out of the saved data source.
            Database = string.Empty;
            User = string.Empty;
            SafePassword = string.Empty;
            AdvancedParameters = string.Empty;
            CommandTimeout = 30;
            Timeout = 15;
            UserNameEditable = true;
            // The updater keeps a reference to this data source; Initialize asks it whether the
            // schema needs upgrading.
            Upgrader = new DatabaseUpdater(this);
        }

        [DefaultValue("")]
        public string AdvancedParameters { get; set; }

        [DefaultValue(30)]
        public int CommandTimeout { get; set; }

        /// <summary>The database (file name for SQLite, schema for MySQL, catalog for SQL Server).</summary>
        [DefaultValue("")]
        public string Database { get; set; }

        [DefaultValue(false)]
        public bool IntegratedSecurity { get; set; }

        [XmlIgnore]
        public string Password
        {
            // The clear password is never stored: reading decrypts SafePassword and writing
            // encrypts into it. An empty value on either side stays empty without calling
            // EncryptionManager.
            get => string.IsNullOrEmpty(SafePassword) ? string.Empty : EncryptionManager.DecryptBasic(SafePassword, PasswordKey);
            set => SafePassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, PasswordKey);
        }

        /// <summary>
        /// The serialized form of Password; because Password is XmlIgnore, only this encrypted text
        /// reaches the saved data source.
        /// </summary>
        [DefaultValue("")]
        public string SafePassword { get; set; }

        /// <summary>Seconds to wait for the server when connecting.</summary>
        [DefaultValue(15)]
        public int Timeout { get; set; }

        [DefaultValue("")]
        public string User { get; set; }

        [DefaultValue(true)]
        public bool UserNameEditable { get; set; }

        [XmlIgnore]
        public abstract string ConnectionString { get; }

        public override bool SupportOfflineMode => true;

        /// <summary>Script that creates the first version of the schema.</summary>
        [XmlIgnore]
        public string DBScriptInit => UpgradeScripts.Count == 0 ? string.Empty : UpgradeScripts[0];

        /// <summary>Scripts in order: script i brings the database from version i to version i + 1.</summary>
        [XmlIgnore]
        protected abstract IList<string> UpgradeScripts { get; }

        /// <summary>
        /// An internal view of the same list, for code in the assembly that is not a subclass.
        /// </summary>
        internal IList<string> Scripts => UpgradeScripts;

        /// <summary>Text of "now" for the engine's SQL (kept for scripts that need it).</summary>
        protected virtual string NowUtcSql => "CURRENT_TIMESTAMP";

        /// <summary>
        /// Copies this instance's database settings onto the given data source after the base copy;
        /// a target of another kind gets only the base part. SafePassword is copied as encrypted
        /// text, and both decrypt it with the same fixed key.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (dataSource is DatabaseConnectionDataSource database)
            {
                database.AdvancedParameters = AdvancedParameters;
                database.CommandTimeout = CommandTimeout;
                database.Database = Database;
                database.IntegratedSecurity = IntegratedSecurity;
                database.SafePassword = SafePassword;
                database.Timeout = Timeout;
                database.User = User;
                database.UserNameEditable = UserNameEditable;
            }
        }

        /// <summary>
        /// Subclasses return an unopened connection for their engine; OpenConnection and
        /// TestConnection open it.
        /// </summary>
        public abstract DbConnection CreateDbConnection(string connectionString);

        /// <summary>A named parameter; the command of the engine copies its name and value.</summary>
        public virtual IDbDataParameter CreateParameter(string name, object value)
        {
            return new DatabaseParameter(name, value);
        }

        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Attachments are removed before the row, with no transaction passed; in the base
            // attachment part this does nothing.
            Attachment?.DeleteAttachments(connection, null);
            // The stored, still encrypted row data is read so that a deletion record can keep it;
            // when there is no row, nothing is recorded.
            string data = ExecuteScalar<string>("SELECT Data FROM Connections WHERE ID = @ID", CreateParameter("@ID", ToDbId(connection.ID)));
            if (data != null)
            {
                AddHistory(connection, data, "d");
            }

            // True only when a row was actually removed; an id not in the table gives false after
            // the attachment step has already run.
            return ExecuteNonQuery("DELETE FROM Connections WHERE ID = @ID", CreateParameter("@ID", ToDbId(connection.ID))) > 0;
        }

        public int ExecuteNonQuery(string sql, params IDbDataParameter[] parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a script of several statements separated by ';' at line ends.</summary>
        public void ExecuteScript(string script)
        {
            using (DbConnection connection = OpenConnection())
            {
                // All statements run one after another on the same open connection, with no
                // transaction; the first failing statement throws and the rest never run.
                foreach (string statement in SplitScript(script))
                {
                    using (DbCommand command = CreateCommand(connection, statement, null))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public T ExecuteScalar<T>(string sql, params IDbDataParameter[] parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            {
                // The raw scalar, null when the query returns no row, is converted to T by
                // SQLiteHelper.ConvertValue on every engine, not only SQLite.
                return SQLiteHelper.ConvertValue<T>(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// read is called once per row while the reader is open, so it must copy what it needs from
        /// the record rather than keep the record.
        /// </summary>
        public List<T> ExecuteReader<T>(string sql, Func<IDataRecord, T> read, params IDbDataParameter[] parameters)
        {
            var list = new List<T>();
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(read(reader));
                }
            }

            return list;
        }

        public override Connection[] GetConnections()
        {
            // Entries of the current vault are read, and rows with no RepositoryID at all are
            // included as well.
            var rows = ExecuteReader(
                "SELECT ID, Data, SecurityGroup, RepositoryID FROM Connections WHERE RepositoryID = @RepositoryID OR RepositoryID IS NULL",
                r => new DatabaseConnectionInformation
                {
                    ConnectionID = ReadGuid(r, 0),
                    Value = r.IsDBNull(1) ? null : Convert.ToString(r.GetValue(1)),
                    SecurityGroup = r.IsDBNull(2) ? (Guid?)null : ReadGuid(r, 2),
                    RepositoryID = r.IsDBNull(3) ? null : Convert.ToString(r.GetValue(3)),
                },
                CreateParameter("@RepositoryID", CurrentRepositoryID));

            // All rows are decrypted and deserialized in one step, and a null result becomes an
            // empty array so callers never get null. The rows are disposed only once their data
            // has been turned into entries.
            Connection[] connections = DatabaseConnectionInformation.DecryptAndDeserializeData(this, rows) ?? new Connection[0];
            rows.ForEach(r => r.Dispose());
            return connections;
        }

        public override DataSourceSettings GetDataSourceSettings()
        {
            string settings = null;
            try
            {
                // A missing table or column makes this throw; the error is logged only at debug
                // level and treated like empty settings.
                settings = ExecuteScalar<string>("SELECT Settings FROM DatabaseInfo");
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            if (string.IsNullOrEmpty(settings))
            {
                // When no settings are stored, the base class's settings are returned instead.
                return base.GetDataSourceSettings();
            }

            return SerializationManager.LoadObjectFromString<DataSourceSettings>(settings);
        }

        /// <summary>Version of the schema in the database (0 when it has none yet).</summary>
        public int GetSchemaVersion()
        {
            try
            {
                // A null column or no row gives 0. A fresh database without a DatabaseInfo table
                // throws a DbException, which also reads as 0.
                return ExecuteScalar<int?>("SELECT DatabaseVersion FROM DatabaseInfo") ?? 0;
            }
            catch (DbException)
            {
                return 0;
            }
        }

        /// <summary>Brings the schema to the latest version, then logs in.</summary>
        public override bool Initialize()
        {
            // The upgrade runs only when the updater reports the schema behind; true is returned
            // either way, and an upgrade failure leaves by exception.
            if (Upgrader.NeedUpgrade)
            {
                Upgrader.Upgrade(true);
            }

            return true;
        }

        /// <summary>Inserts or updates the entry: true when saved (ConnectionManager reads false as a failure), null without entry.</summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The entry is serialized and encrypted before any database call, so a failure here
            // leaves the row untouched.
            string data = SerializeForDatabase(connection);
            string stored = SecurityProviderManager.Provider.Encrypt(this, connection.ID, data);
            object id = ToDbId(connection.ID);
            // The entry's own vault wins; an entry without one is saved into the current vault.
            object repository = string.IsNullOrEmpty(connection.RepositoryID) ? (object)CurrentRepositoryID : connection.RepositoryID;
            // Guid.Empty means no security group and is stored as NULL, which GetConnections reads
            // back as null through its IsDBNull check.
            object securityGroup = connection.SecurityGroup == Guid.Empty ? DBNull.Value : ToDbId(connection.SecurityGroup);
            DateTime now = DateTime.UtcNow;
            // The user logged in to the data source's security, else the operating system account
            // name. This differs from CurrentUserName, which uses the User setting.
            string user = Security?.CurrentLoggedUserName ?? Environment.UserName;

            // Whether the current row exists decides between insert and update; on update, its
            // data becomes the history record.
            string previous = ExecuteScalar<string>("SELECT Data FROM Connections WHERE ID = @ID", CreateParameter("@ID", id));
            if (previous == null)
            {
                // The creation and modification columns get the same time and user. Each
                // placeholder has its own parameter name, as with @Now2 and @User2, even where the
                // values repeat.
                ExecuteNonQuery(
                    "INSERT INTO Connections (ID, RepositoryID, Name, GroupName, ConnectionType, SecurityGroup, Data, CreationDate, CreationUsername, ModifiedDate, ModifiedUsername) " +
                    "VALUES (@ID, @RepositoryID, @Name, @GroupName, @ConnectionType, @SecurityGroup, @Data, @Now, @User, @Now2, @User2)",
                    CreateParameter("@ID", id),
                    CreateParameter("@RepositoryID", repository),
                    CreateParameter("@Name", connection.Name ?? string.Empty),
                    CreateParameter("@GroupName", connection.Group ?? string.Empty),
                    CreateParameter("@ConnectionType", (int)connection.ConnectionType),
                    CreateParameter("@SecurityGroup", securityGroup),
                    CreateParameter("@Data", stored),
                    CreateParameter("@Now", now),
                    CreateParameter("@User", user),
                    CreateParameter("@Now2", now),
                    CreateParameter("@User2", user));
                return true;
            }

            // History is written before the overwrite so it keeps the former data. A failure there
            // is logged inside AddHistory and does not stop the update.
            AddHistory(connection, previous, "u");
            ExecuteNonQuery(
                "UPDATE Connections SET RepositoryID = @RepositoryID, Name = @Name, GroupName = @GroupName, ConnectionType = @ConnectionType, " +
                "SecurityGroup = @SecurityGroup, Data = @Data, ModifiedDate = @Now, ModifiedUsername = @User WHERE ID = @ID",
                CreateParameter("@RepositoryID", repository),
                CreateParameter("@Name", connection.Name ?? string.Empty),
                CreateParameter("@GroupName", connection.Group ?? string.Empty),
                CreateParameter("@ConnectionType", (int)connection.ConnectionType),
                CreateParameter("@SecurityGroup", securityGroup),
                CreateParameter("@Data", stored),
                CreateParameter("@Now", now),
                CreateParameter("@User", user),
                CreateParameter("@ID", id));
            // Returns true whatever number of rows the UPDATE touched.
            return true;
        }

        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            if (dataSourceSettings == null)
            {
                return;
            }

            string settings;
            SerializationMode mode = dataSourceSettings.SerializationMode;
            try
            {
                // The mode is switched to Database only for serialization; the finally block
                // restores the caller's mode even when serialization throws.
                dataSourceSettings.SerializationMode = SerializationMode.Database;
                settings = SerializationManager.SaveObjectToString(dataSourceSettings);
            }
            finally
            {
                dataSourceSettings.SerializationMode = mode;
            }

            // The statement has no WHERE clause, so it writes to every DatabaseInfo row; when the
            // table has no row, nothing is stored.
            ExecuteNonQuery("UPDATE DatabaseInfo SET Settings = @Settings", CreateParameter("@Settings", settings));
        }

        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            // The key is "Roaming." plus the enum name, giving Roaming.Favorites or
            // Roaming.Layout.
            return GetUserSetting("Roaming." + settingType);
        }

        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            SaveUserSetting("Roaming." + settingType, data);
        }

        public override void SaveConnectionOverrides(string content)
        {
            SaveUserSetting("ConnectionOverrides", content);
        }

        /// <summary>A setting of the current user kept in the database (null when none).</summary>
        public string GetUserSetting(string name)
        {
            return ExecuteScalar<string>("SELECT SettingValue FROM UserSetting WHERE UserName = @UserName AND SettingName = @SettingName",
                CreateParameter("@UserName", CurrentUserName), CreateParameter("@SettingName", name));
        }

        public void SaveUserSetting(string name, string value)
        {
            // Deleting before inserting replaces any earlier value and keeps one row per user and
            // name; a null value is stored as an empty string.
            ExecuteNonQuery("DELETE FROM UserSetting WHERE UserName = @UserName AND SettingName = @SettingName",
                CreateParameter("@UserName", CurrentUserName), CreateParameter("@SettingName", name));
            ExecuteNonQuery("INSERT INTO UserSetting (UserName, SettingName, SettingValue) VALUES (@UserName, @SettingName, @SettingValue)",
                CreateParameter("@UserName", CurrentUserName), CreateParameter("@SettingName", name), CreateParameter("@SettingValue", value ?? string.Empty));
        }

        /// <summary>Opens a connection with the given connection string (the data source's own when null); null when it works, else the error.</summary>
        public virtual string TestConnection(string connectionString)
        {
            try
            {
                // A null argument tests the data source's own connection string; the connection is
                // closed right after it opens.
                using (DbConnection connection = CreateDbConnection(connectionString ?? ConnectionString))
                {
                    connection.Open();
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception, not only a database one, comes back as message text instead of
                // propagating.
                return GetConnectionErrorMessage(ex, false);
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Database : Name;
        }

        internal static Guid ReadGuid(IDataRecord record, int index)
        {
            // Engines return ids in different forms, and three are accepted. A Guid is returned as
            // is, a 16-byte array becomes new Guid(bytes), and text is parsed; anything else,
            // DBNull included, gives Guid.Empty.
            object value = record.GetValue(index);
            switch (value)
            {
                case Guid guid:
                    return guid;
                case byte[] bytes when bytes.Length == 16:
                    return new Guid(bytes);
                default:
                    return Guid.TryParse(Convert.ToString(value), out Guid parsed) ? parsed : Guid.Empty;
            }
        }

        /// <summary>The user name recorded with changes and user settings.</summary>
        protected virtual string CurrentUserName => string.IsNullOrEmpty(User) ? Environment.UserName : User;

        /// <summary>The vault whose entries are read (the data source's current one, or the default vault).</summary>
        protected string CurrentRepositoryID => string.IsNullOrEmpty(RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : RepositoryID;

        /// <summary>An id as this engine's parameter (text, or the native Guid type).</summary>
        public virtual object ToDbId(Guid id)
        {
            // The default is the hyphenated 36-character text form: 8 hex digits, then groups of
            // 4, 4, 4 and 12.
            return id.ToString();
        }

        protected DbCommand CreateCommand(DbConnection connection, string sql, IDbDataParameter[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // A CommandTimeout of zero or less falls back to 30 seconds.
            command.CommandTimeout = CommandTimeout > 0 ? CommandTimeout : 30;
            if (parameters != null)
            {
                foreach (IDbDataParameter parameter in parameters)
                {
                    var copy = command.CreateParameter();
                    copy.ParameterName = parameter.ParameterName;
                    // Providers need DBNull.Value, not null, to send SQL NULL.
                    copy.Value = parameter.Value ?? DBNull.Value;
                    if (parameter.Value is byte[])
                    {
                        // Byte arrays are marked Binary explicitly so the provider binds them as
                        // binary data.
                        copy.DbType = DbType.Binary;
                    }

                    command.Parameters.Add(copy);
                }
            }

            return command;
        }

        protected virtual DbConnection OpenConnection()
        {
            // A new connection is made on each call, and each caller disposes the one it gets, so
            // nothing stays open between calls.
            DbConnection connection = CreateDbConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Keeps the former version of an entry ("u" update, "d" deletion) in ConnectionHistory.</summary>
        private void AddHistory(Connection connection, string data, string historyType)
        {
            try
            {
                ExecuteNonQuery(
                    "INSERT INTO ConnectionHistory (ConnectionID, RepositoryID, Name, GroupName, ConnectionType, Data, HistoryType, ModifiedDate, ModifiedUsername) " +
                    "VALUES (@ConnectionID, @RepositoryID, @Name, @GroupName, @ConnectionType, @Data, @HistoryType, @Now, @User)",
                    CreateParameter("@ConnectionID", ToDbId(connection.ID)),
                    CreateParameter("@RepositoryID", string.IsNullOrEmpty(connection.RepositoryID) ? (object)CurrentRepositoryID : connection.RepositoryID),
                    CreateParameter("@Name", connection.Name ?? string.Empty),
                    CreateParameter("@GroupName", connection.Group ?? string.Empty),
                    CreateParameter("@ConnectionType", (int)connection.ConnectionType),
                    CreateParameter("@Data", data),
                    CreateParameter("@HistoryType", historyType),
                    CreateParameter("@Now", DateTime.UtcNow),
                    CreateParameter("@User", CurrentUserName));
            }
            catch (DbException ex)
            {
                // History is best effort: a database error is only logged, and the save or delete
                // that called AddHistory goes on.
                LogManager.LogDebug(ex);
            }
        }

        private static string SerializeForDatabase(Connection connection)
        {
            // SerializationMode is saved and restored around serialization, as for data source
            // settings, so the entry in memory keeps its mode.
            SerializationMode mode = connection.SerializationMode;
            try
            {
                connection.SerializationMode = SerializationMode.Database;
                return SerializationManager.SaveObjectToString(connection);
            }
            finally
            {
                connection.SerializationMode = mode;
            }
        }

        private static IEnumerable<string> SplitScript(string script)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                yield break;
            }

            // Carriage returns are dropped first so Windows line ends match ";\n". For example,
            // "CREATE TABLE A (X INT);\r\nCREATE TABLE B (Y INT);" gives two statements, the last
            // keeping its ';' until TrimEnd. A ';' that is not at a line end stays inside its
            // statement.
            foreach (string part in script.Replace("\r", string.Empty).Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string statement = part.Trim().TrimEnd(';').Trim();
                // Blank parts, such as empty lines after the last statement, are skipped.
                if (statement.Length > 0)
                {
                    yield return statement;
                }
            }
        }
    }
}

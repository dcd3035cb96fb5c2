/*
 * Produces the script that creates a data source's tables in a MySQL schema. Every statement ends
 * with a semicolon and a line break, and every table is created only when absent. Running the
 * script again therefore leaves existing tables and their data alone.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>The tables of a MySQL/MariaDB data source (same shape as the SQLite ones).</summary>
    internal static class MySQLSchema
    {
        /// <summary>Creates the tables in the schema (named first, so that it also runs on a server connection).</summary>
        public static string InitScript(string database)
        {
            // When a database is named, the script first switches to it under a quoted name, so
            // the tables land in that schema even on a connection opened to the server alone. An
            // empty name leaves the connection's own schema in use.
            string use = string.IsNullOrEmpty(database) ? string.Empty : "USE " + MySQLHelper.QuoteName(database) + ";\n";
            // The DatabaseInfo insert runs only while that table is empty, so the table ends up
            // with one row: version 1 with a UUID as DBID. A second run adds nothing. Entry ids
            // are CHAR(36), the text form of a GUID. Long texts use LONGTEXT, attachment bytes use
            // LONGBLOB, dates use DATETIME(6), and every table is utf8mb4. UserSetting is keyed by
            // user and setting name together, so each user holds one value per setting.
            return use +
                "CREATE TABLE IF NOT EXISTS DatabaseInfo (DatabaseVersion INT NOT NULL DEFAULT 0, DBID VARCHAR(64) NULL, Settings LONGTEXT NULL) CHARACTER SET utf8mb4;\n" +
                "INSERT INTO DatabaseInfo (DatabaseVersion, DBID) SELECT 1, UUID() FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM DatabaseInfo);\n" +
                "CREATE TABLE IF NOT EXISTS Connections (ID CHAR(36) NOT NULL PRIMARY KEY, RepositoryID CHAR(36) NULL, Name VARCHAR(255) NULL, GroupName VARCHAR(1024) NULL, " +
                "ConnectionType INT NOT NULL DEFAULT 0, SecurityGroup CHAR(36) NULL, Data LONGTEXT NOT NULL, CreationDate DATETIME(6) NULL, CreationUsername VARCHAR(255) NULL, " +
                "ModifiedDate DATETIME(6) NULL, ModifiedUsername VARCHAR(255) NULL, KEY IX_Connections_RepositoryID (RepositoryID)) CHARACTER SET utf8mb4;\n" +
                "CREATE TABLE IF NOT EXISTS ConnectionHistory (ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY, ConnectionID CHAR(36) NOT NULL, RepositoryID CHAR(36) NULL, Name VARCHAR(255) NULL, " +
                "GroupName VARCHAR(1024) NULL, ConnectionType INT NULL, Data LONGTEXT NULL, HistoryType VARCHAR(1) NULL, ModifiedDate DATETIME(6) NULL, ModifiedUsername VARCHAR(255) NULL, " +
                "KEY IX_ConnectionHistory_ConnectionID (ConnectionID)) CHARACTER SET utf8mb4;\n" +
                "CREATE TABLE IF NOT EXISTS ConnectionLog (ID CHAR(36) NOT NULL PRIMARY KEY, LogKind INT NOT NULL DEFAULT 0, ConnectionID CHAR(36) NULL, ConnectionName VARCHAR(255) NULL, " +
                "ConnectionTypeName VARCHAR(255) NULL, GroupName VARCHAR(1024) NULL, HostName VARCHAR(255) NULL, RepositoryID CHAR(36) NULL, Message LONGTEXT NULL, MessageType INT NULL, " +
                "Comment LONGTEXT NULL, TicketNumber VARCHAR(255) NULL, Prompt LONGTEXT NULL, ClosePrompt LONGTEXT NULL, Username VARCHAR(255) NULL, LoggedUserName VARCHAR(255) NULL, " +
                "MachineName VARCHAR(255) NULL, Application VARCHAR(255) NULL, ConnectionUsername VARCHAR(255) NULL, StartDateTime DATETIME(6) NULL, StartDateTimeUTC DATETIME(6) NULL, " +
                "EndDateTime DATETIME(6) NULL, EndDateTimeUTC DATETIME(6) NULL, IsEmbedded INT NULL, KEY IX_ConnectionLog_ConnectionID (ConnectionID)) CHARACTER SET utf8mb4;\n" +
                "CREATE TABLE IF NOT EXISTS Attachment (ID CHAR(36) NOT NULL PRIMARY KEY, ConnectionID CHAR(36) NOT NULL, Title VARCHAR(255) NULL, Filename VARCHAR(1024) NULL, Size BIGINT NULL, " +
                "Data LONGBLOB NULL, IsPrivate INT NOT NULL DEFAULT 0, PrivateSubType VARCHAR(64) NULL, CreatedBy VARCHAR(255) NULL, ModifiedUsername VARCHAR(255) NULL, " +
                "ModifiedLoggedUsername VARCHAR(255) NULL, CreationDate DATETIME(6) NULL, ModifiedDate DATETIME(6) NULL, KEY IX_Attachment_ConnectionID (ConnectionID)) CHARACTER SET utf8mb4;\n" +
                "CREATE TABLE IF NOT EXISTS Handbook (ID CHAR(36) NOT NULL PRIMARY KEY, ConnectionID CHAR(36) NOT NULL, Name VARCHAR(255) NULL, Data LONGTEXT NULL, IsDefault INT NOT NULL DEFAULT 0, " +
                "SortPriority INT NOT NULL DEFAULT 0, CreationDate DATETIME(6) NULL, CreationUsername VARCHAR(255) NULL, ModifiedDate DATETIME(6) NULL, ModifiedUsername VARCHAR(255) NULL) CHARACTER SET utf8mb4;\n" +
                "CREATE TABLE IF NOT EXISTS UserSetting (UserName VARCHAR(255) NOT NULL, SettingName VARCHAR(255) NOT NULL, SettingValue LONGTEXT NULL, PRIMARY KEY (UserName, SettingName)) CHARACTER SET utf8mb4;\n";
        }
    }
}

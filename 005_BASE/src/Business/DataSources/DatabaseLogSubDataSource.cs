using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Activity log, administration log, server log and entry history kept in the data source's database
    /// (tables ConnectionLog, with LogKind 0 = entries, 1 = administration, 2 = server, and ConnectionHistory).
    /// </summary>
    public class DatabaseLogSubDataSource : LogSubDataSource
    {
        /// <summary>
        /// These values are stored in the LogKind column. The literal "LogKind IN (0, 1)" in
        /// BackupLogs and DeleteLogs repeats them.
        /// </summary>
        protected const int LogKindEntry = 0;
        protected const int LogKindAdministration = 1;
        protected const int LogKindServer = 2;

        /// <summary>
        /// The column order matches the ordinals 0 to 22 in ReadLog and the value list in Insert. A
        /// new column has to be added in all three.
        /// </summary>
        private const string LogColumns = "ID, ConnectionID, ConnectionName, ConnectionTypeName, GroupName, HostName, RepositoryID, Message, MessageType, Comment, TicketNumber, " +
                                          "Prompt, ClosePrompt, Username, LoggedUserName, MachineName, Application, StartDateTime, StartDateTimeUTC, EndDateTime, EndDateTimeUTC, IsEmbedded, ConnectionUsername";

        public override bool IsDeleteLogSupported => true;

        public override bool IsSupported => true;

        public override bool IsVersionHistorySupported => true;

        public override bool IsVersionHistoryDeleteSupported => true;

        public override bool IsServerLogSupported => true;

        protected DatabaseConnectionDataSource DatabaseSource => Parent as DatabaseConnectionDataSource;

        public override bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
        {
            // BackupLogs and DeleteLogs build the same conditions, so a backup with a given filter
            // selects the rows a delete with that filter removes. Server logs (kind 2) are never
            // included.
            var conditions = new List<string> { filter != null && filter.IncludeAdministrationLogs ? "LogKind IN (0, 1)" : "LogKind = " + LogKindEntry };
            var parameters = new List<IDbDataParameter>();
            AddDeleteConditions(filter, conditions, parameters);
            ConnectionLogEntity[] logs = ReadLogs(conditions, parameters);
            // Any existing file at backupPath is replaced.
            File.WriteAllText(backupPath, SerializationManager.SaveObjectToString(logs));
            return true;
        }

        public override bool DeleteEntryHistory(DateTime date)
        {
            // ReadHistory converts ModifiedDate to local time, which shows it is stored in UTC, so
            // the cutoff is converted too. Only rows strictly older are removed.
            return DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionHistory WHERE ModifiedDate < @Date", P("@Date", date.ToUniversalTime())) >= 0;
        }

        public override void DeleteHistory()
        {
            DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionHistory");
        }

        public override bool DeleteHistory(DateTime date)
        {
            return DeleteEntryHistory(date);
        }

        public override void DeleteHistory(DateTime date, Guid connectionID)
        {
            DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionHistory WHERE ModifiedDate < @Date AND ConnectionID = @ConnectionID",
                P("@Date", date.ToUniversalTime()), P("@ConnectionID", DatabaseSource.ToDbId(connectionID)));
        }

        public override void DeleteHistory(Guid connectionID)
        {
            DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionHistory WHERE ConnectionID = @ConnectionID", P("@ConnectionID", DatabaseSource.ToDbId(connectionID)));
        }

        public override void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            // ConnectionID is matched as well, so a history ID that belongs to another entry
            // deletes nothing.
            DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionHistory WHERE ID = @ID AND ConnectionID = @ConnectionID",
                P("@ID", historyID), P("@ConnectionID", DatabaseSource.ToDbId(connectionID)));
        }

        public override bool DeleteLogs(DeleteConnectionLogFilter filter)
        {
            var conditions = new List<string> { filter != null && filter.IncludeAdministrationLogs ? "LogKind IN (0, 1)" : "LogKind = " + LogKindEntry };
            var parameters = new List<IDbDataParameter>();
            AddDeleteConditions(filter, conditions, parameters);
            // With a null filter this removes every entry log row, and no administration rows.
            DatabaseSource.ExecuteNonQuery("DELETE FROM ConnectionLog WHERE " + string.Join(" AND ", conditions), parameters.ToArray());
            return true;
        }

        public override ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            var conditions = new List<string> { "LogKind = " + LogKindAdministration };
            var parameters = new List<IDbDataParameter>();
            if (filter != null)
            {
                AddDateConditions(filter.StartDateUTC, filter.EndDateUTC, conditions, parameters);
                if (!string.IsNullOrEmpty(filter.UserName))
                {
                    conditions.Add("Username = @UserName");
                    parameters.Add(P("@UserName", filter.UserName));
                }
            }

            return ReadLogs(conditions, parameters);
        }

        public override string[] GetGroupNames() => Distinct("GroupName");

        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return ReadHistory("ConnectionID = @ConnectionID", P("@ConnectionID", DatabaseSource.ToDbId(connectionID)));
        }

        public override string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            // The row is looked up by ID alone. connectionID is passed to the security provider to
            // decrypt the stored data.
            string stored = DatabaseSource.ExecuteScalar<string>("SELECT Data FROM ConnectionHistory WHERE ID = @ID", P("@ID", historyID));
            return stored == null ? null : SecurityProviderManager.Provider.Decrypt(DatabaseSource, connectionID, stored);
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            // History of deleted entries: rows of type 'd' whose entry is no longer in
            // Connections.
            return ReadHistory("HistoryType = 'd' AND ConnectionID NOT IN (SELECT ID FROM Connections)");
        }

        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            var conditions = new List<string> { "LogKind = " + LogKindEntry };
            var parameters = new List<IDbDataParameter>();
            if (filter != null)
            {
                if (filter.ConnectionID.HasValue)
                {
                    conditions.Add("ConnectionID = @ConnectionID");
                    parameters.Add(P("@ConnectionID", DatabaseSource.ToDbId(filter.ConnectionID.Value)));
                }

                // UTC bounds are preferred. Local bounds are converted, because the query compares
                // StartDateTimeUTC.
                AddDateConditions(filter.StartDateUTC ?? filter.StartDate?.ToUniversalTime(), filter.EndDateUTC ?? filter.EndDate?.ToUniversalTime(), conditions, parameters);
                if (!string.IsNullOrEmpty(filter.Message))
                {
                    conditions.Add("Message LIKE @Message");
                    // Substring match: the text is wrapped in %.
                    parameters.Add(P("@Message", "%" + filter.Message + "%"));
                }

                if (!string.IsNullOrEmpty(filter.UserName))
                {
                    conditions.Add("Username LIKE @UserName");
                    parameters.Add(P("@UserName", "%" + filter.UserName + "%"));
                }
            }

            return ReadLogs(conditions, parameters);
        }

        public override string[] GetMachineNames() => Distinct("MachineName");

        public override ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            // A session counts as open while its entry row has no end time and no message type.
            // Rows written with a message type never count.
            return ReadLogs(
                new List<string> { "LogKind = " + LogKindEntry, "EndDateTimeUTC IS NULL", "MessageType IS NULL", "ConnectionID = @ConnectionID" },
                new List<IDbDataParameter> { P("@ConnectionID", DatabaseSource.ToDbId(connectionID)) });
        }

        public override ConnectionLogEntity[] GetOpenedConnections()
        {
            // Only sessions of the current user on this machine.
            return ReadLogs(
                new List<string> { "LogKind = " + LogKindEntry, "EndDateTimeUTC IS NULL", "MessageType IS NULL", "Username = @UserName", "MachineName = @MachineName" },
                new List<IDbDataParameter> { P("@UserName", CurrentUserName), P("@MachineName", Environment.MachineName) });
        }

        public override LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            var conditions = new List<string> { "LogKind = " + LogKindServer };
            var parameters = new List<IDbDataParameter>();
            if (filter != null)
            {
                AddDateConditions(filter.StartDateUTC, filter.EndDateUTC, conditions, parameters);
                if (!string.IsNullOrEmpty(filter.Message))
                {
                    conditions.Add("Message LIKE @Message");
                    parameters.Add(P("@Message", "%" + filter.Message + "%"));
                }

                AddCustomWhereFilters(filter, conditions, parameters);
            }

            // IDs are positions 1..n in newest-first order, not row IDs, so they can differ
            // between calls.
            int index = 0;
            return ReadLogs(conditions, parameters).Select(l => new LogMessageEntity
            {
                ID = ++index,
                CreationDate = l.StartDateTimeUTC ?? DateTime.MinValue,
                Level = l.MessageType.HasValue ? ((LogMessageType)l.MessageType.Value).ToString() : string.Empty,
                Message = l.Message,
                Source = l.Comment,
                Username = l.Username,
            }).ToArray();
        }

        public override string[] GetUserNames() => Distinct("Username");

        public override void LogConnectionClosed(LogConnectionClosedInfo log)
        {
            // Nothing is written while offline. ResultID is the row ID given when the session was
            // opened, so without it there is no row to close.
            if (OfflineManager.IsOffline || log == null || string.IsNullOrEmpty(log.ResultID))
            {
                return;
            }

            DatabaseSource.ExecuteNonQuery(
                "UPDATE ConnectionLog SET EndDateTime = @EndDateTime, EndDateTimeUTC = @EndDateTimeUTC, ClosePrompt = @ClosePrompt WHERE ID = @ID",
                P("@EndDateTime", log.EndDateTime ?? DateTime.Now),
                P("@EndDateTimeUTC", log.EndDateTimeUtc ?? DateTime.UtcNow),
                P("@ClosePrompt", log.ClosePrompt),
                P("@ID", log.ResultID));
        }

        public override void UpdateLog(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
            {
                return;
            }

            DatabaseSource.ExecuteNonQuery(
                "UPDATE ConnectionLog SET Comment = @Comment, TicketNumber = @TicketNumber, ClosePrompt = @ClosePrompt, EndDateTime = @EndDateTime, EndDateTimeUTC = @EndDateTimeUTC WHERE ID = @ID",
                P("@Comment", connectionLog.Comment),
                P("@TicketNumber", connectionLog.TicketNumber),
                P("@ClosePrompt", connectionLog.ClosePrompt),
                P("@EndDateTime", connectionLog.EndDateTime ?? connectionLog.ManualEndDateTime),
                P("@EndDateTimeUTC", connectionLog.EndDateTimeUTC ?? connectionLog.ManualEndDateTime?.ToUniversalTime()),
                P("@ID", connectionLog.ID.ToString()));
        }

        /// <summary>Lets an engine add its own conditions to the server log query.</summary>
        protected virtual void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
        }

        protected override void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            Insert(LogKindEntry, Guid.NewGuid(), info, (int)connectionLogMessage, info.Message, null);
        }

        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            // ResultID becomes the row ID so that LogConnectionClosed can find this row later. A
            // new Guid is used when there is none.
            Insert(LogKindEntry, info.ResultID ?? Guid.NewGuid(), info, info.ConnectionLogMessage.HasValue ? (int?)info.ConnectionLogMessage.Value : null, info.Message, info);
        }

        protected override void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            // The end is set to now, so these rows never appear among open sessions.
            Insert(LogKindEntry, Guid.NewGuid(), info, null, info.Message, null, DateTime.UtcNow);
        }

        protected override void InsertLog(LogVPNOpenedInfo info)
        {
            Insert(LogKindEntry, Guid.NewGuid(), info, null, string.IsNullOrEmpty(info.Message) ? "VPN opened" : info.Message, null, DateTime.UtcNow);
        }

        protected override void InsertLog(LogVPNClosedInfo info)
        {
            Insert(LogKindEntry, Guid.NewGuid(), info, null, string.IsNullOrEmpty(info.Message) ? "VPN closed" : info.Message, null, DateTime.UtcNow);
        }

        protected override void InsertLog(LogAdministrationAuditInfo info)
        {
            // Administration rows carry no ConnectionID. Start and end are both the audit time.
            DatabaseSource.ExecuteNonQuery(
                "INSERT INTO ConnectionLog (ID, LogKind, ConnectionName, Message, MessageType, Username, LoggedUserName, MachineName, StartDateTime, StartDateTimeUTC, EndDateTime, EndDateTimeUTC) " +
                "VALUES (@ID, @LogKind, @ConnectionName, @Message, @MessageType, @Username, @LoggedUserName, @MachineName, @StartDateTime, @StartDateTimeUTC, @EndDateTime, @EndDateTimeUTC)",
                P("@ID", Guid.NewGuid().ToString()),
                P("@LogKind", LogKindAdministration),
                P("@ConnectionName", info.Name),
                P("@Message", info.Details),
                P("@MessageType", (int)info.ConnectionLogMessage),
                P("@Username", CurrentUserName),
                P("@LoggedUserName", Environment.UserName),
                P("@MachineName", Environment.MachineName),
                P("@StartDateTime", info.DateTimeUtc.ToLocalTime()),
                P("@StartDateTimeUTC", info.DateTimeUtc),
                P("@EndDateTime", info.DateTimeUtc.ToLocalTime()),
                P("@EndDateTimeUTC", info.DateTimeUtc));
        }

        protected override void InsertLog(LogServerInfo info)
        {
            DateTime now = DateTime.UtcNow;
            DatabaseSource.ExecuteNonQuery(
                "INSERT INTO ConnectionLog (ID, LogKind, Message, MessageType, Comment, Username, LoggedUserName, MachineName, StartDateTime, StartDateTimeUTC, EndDateTime, EndDateTimeUTC) " +
                "VALUES (@ID, @LogKind, @Message, @MessageType, @Comment, @Username, @LoggedUserName, @MachineName, @StartDateTime, @StartDateTimeUTC, @EndDateTime, @EndDateTimeUTC)",
                P("@ID", Guid.NewGuid().ToString()),
                P("@LogKind", LogKindServer),
                P("@Message", info.Message),
                P("@MessageType", (int)info.MessageType),
                P("@Comment", info.Title),
                P("@Username", CurrentUserName),
                P("@LoggedUserName", Environment.UserName),
                P("@MachineName", Environment.MachineName),
                P("@StartDateTime", now.ToLocalTime()),
                P("@StartDateTimeUTC", now),
                P("@EndDateTime", now.ToLocalTime()),
                P("@EndDateTimeUTC", now));
        }

        private string CurrentUserName => Parent?.Security?.CurrentLoggedUserName ?? Environment.UserName;

        /// <summary>
        /// Both bounds are inclusive and test only the start time. A session that started before
        /// the start bound is left out even if it ended inside the range.
        /// </summary>
        private static void AddDateConditions(DateTime? startUtc, DateTime? endUtc, List<string> conditions, List<IDbDataParameter> parameters)
        {
            if (startUtc.HasValue)
            {
                conditions.Add("StartDateTimeUTC >= @StartUTC");
                parameters.Add(P("@StartUTC", startUtc.Value));
            }

            if (endUtc.HasValue)
            {
                conditions.Add("StartDateTimeUTC <= @EndUTC");
                parameters.Add(P("@EndUTC", endUtc.Value));
            }
        }

        private void AddDeleteConditions(DeleteConnectionLogFilter filter, List<string> conditions, List<IDbDataParameter> parameters)
        {
            if (filter == null)
            {
                return;
            }

            if (filter.OlderThanUTC.HasValue)
            {
                // Strictly older than the cutoff.
                conditions.Add("StartDateTimeUTC < @OlderThan");
                parameters.Add(P("@OlderThan", filter.OlderThanUTC.Value));
            }

            if (filter.ConnectionID.HasValue)
            {
                conditions.Add("ConnectionID = @ConnectionID");
                parameters.Add(P("@ConnectionID", DatabaseSource.ToDbId(filter.ConnectionID.Value)));
            }
        }

        /// <summary>
        /// The column name is spliced into the SQL; only fixed names are passed. Null and empty
        /// values are dropped.
        /// </summary>
        private string[] Distinct(string column)
        {
            return DatabaseSource.ExecuteReader("SELECT DISTINCT " + column + " FROM ConnectionLog WHERE " + column + " IS NOT NULL ORDER BY " + column,
                r => Convert.ToString(r.GetValue(0))).Where(v => !string.IsNullOrEmpty(v)).ToArray();
        }

        /// <summary>
        /// endUtc, when given, overrides the end times in info, and the local end is derived from
        /// it.
        /// </summary>
        private void Insert(int logKind, Guid id, LogConnectionInfo info, int? messageType, string message, LogConnectionOpenedInfo opened, DateTime? endUtc = null)
        {
            Connection connection = info.Connection;
            DatabaseSource.ExecuteNonQuery(
                "INSERT INTO ConnectionLog (" + LogColumns + ", LogKind) VALUES (@ID, @ConnectionID, @ConnectionName, @ConnectionTypeName, @GroupName, @HostName, @RepositoryID, @Message, @MessageType, " +
                "@Comment, @TicketNumber, @Prompt, @ClosePrompt, @Username, @LoggedUserName, @MachineName, @Application, @StartDateTime, @StartDateTimeUTC, @EndDateTime, @EndDateTimeUTC, @IsEmbedded, @ConnectionUsername, @LogKind)",
                P("@ID", id.ToString()),
                P("@ConnectionID", connection == null ? null : DatabaseSource.ToDbId(connection.ID)),
                P("@ConnectionName", GetConnectionName(connection)),
                P("@ConnectionTypeName", connection?.ConnectionType.ToString()),
                P("@GroupName", GetConnectionGroup(connection)),
                P("@HostName", ConnectionTypeManager.GetHost(connection)),
                P("@RepositoryID", info.RepositoryID),
                P("@Message", message),
                P("@MessageType", messageType),
                P("@Comment", info.Comment),
                P("@TicketNumber", info.TicketNumber),
                P("@Prompt", opened?.Prompt),
                P("@ClosePrompt", null),
                P("@Username", CurrentUserName),
                P("@LoggedUserName", Environment.UserName),
                P("@MachineName", Environment.MachineName),
                P("@Application", "Remote Desktop Manager"),
                P("@StartDateTime", info.StartDateTime),
                P("@StartDateTimeUTC", info.StartDateTimeUtc),
                P("@EndDateTime", endUtc?.ToLocalTime() ?? info.EndDateTime),
                P("@EndDateTimeUTC", endUtc ?? info.EndDateTimeUtc),
                P("@IsEmbedded", opened?.IsEmbedded == true ? 1 : 0),
                P("@ConnectionUsername", opened?.ConnectionUserName),
                P("@LogKind", logKind));
        }

        private static IDbDataParameter P(string name, object value) => new DatabaseParameter(name, value);

        private ConnectionHistoryEntity[] ReadHistory(string condition, params IDbDataParameter[] parameters)
        {
            return DatabaseSource.ExecuteReader(
                "SELECT ID, ConnectionID, RepositoryID, Name, GroupName, ConnectionType, HistoryType, ModifiedDate, ModifiedUsername FROM ConnectionHistory WHERE " + condition + " ORDER BY ModifiedDate DESC",
                r => new ConnectionHistoryEntity
                {
                    ID = Convert.ToInt32(r.GetValue(0)),
                    ConnectionID = DatabaseConnectionDataSource.ReadGuid(r, 1),
                    RepositoryID = r.IsDBNull(2) ? (Guid?)null : DatabaseConnectionDataSource.ReadGuid(r, 2),
                    Name = r.IsDBNull(3) ? string.Empty : Convert.ToString(r.GetValue(3)),
                    GroupName = r.IsDBNull(4) ? string.Empty : Convert.ToString(r.GetValue(4)),
                    ConnectionType = r.IsDBNull(5) ? 0 : Convert.ToInt32(r.GetValue(5)),
                    HistoryType = r.IsDBNull(6) ? "u" : Convert.ToString(r.GetValue(6)),
                    ModifiedDate = r.IsDBNull(7) ? DateTime.MinValue : SQLiteHelper.ConvertValue<DateTime>(r.GetValue(7)).ToLocalTime(),
                    ModifiedUsername = r.IsDBNull(8) ? string.Empty : Convert.ToString(r.GetValue(8)),
                },
                parameters).ToArray();
        }

        private ConnectionLogEntity[] ReadLogs(List<string> conditions, List<IDbDataParameter> parameters)
        {
            // Newest first.
            string sql = "SELECT " + LogColumns + " FROM ConnectionLog WHERE " + string.Join(" AND ", conditions) + " ORDER BY StartDateTimeUTC DESC";
            return DatabaseSource.ExecuteReader(sql, ReadLog, parameters.ToArray()).ToArray();
        }

        private static ConnectionLogEntity ReadLog(IDataRecord r)
        {
            string Text(int i) => r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i));
            // Dates are returned as stored, with no conversion to local time, unlike ModifiedDate
            // in ReadHistory.
            DateTime? Date(int i) => r.IsDBNull(i) ? (DateTime?)null : SQLiteHelper.ConvertValue<DateTime>(r.GetValue(i));

            var log = new ConnectionLogEntity
            {
                ID = DatabaseConnectionDataSource.ReadGuid(r, 0),
                ConnectionID = r.IsDBNull(1) ? (Guid?)null : DatabaseConnectionDataSource.ReadGuid(r, 1),
                ConnectionName = Text(2),
                ConnectionTypeName = Text(3),
                GroupName = Text(4),
                HostName = Text(5),
                RepositoryID = r.IsDBNull(6) ? (Guid?)null : DatabaseConnectionDataSource.ReadGuid(r, 6),
                Message = Text(7),
                MessageType = r.IsDBNull(8) ? (int?)null : Convert.ToInt32(r.GetValue(8)),
                Comment = Text(9),
                TicketNumber = Text(10),
                Prompt = Text(11),
                ClosePrompt = Text(12),
                Username = Text(13),
                LoggedUserName = Text(14),
                MachineName = Text(15),
                Application = Text(16),
                StartDateTime = Date(17),
                StartDateTimeUTC = Date(18),
                EndDateTime = Date(19),
                EndDateTimeUTC = Date(20),
                IsEmbedded = r.IsDBNull(21) ? (bool?)null : Convert.ToInt32(r.GetValue(21)) != 0,
                ConnectionUsername = Text(22),
            };

            // ActiveTime is set only when both UTC times are known. Open sessions have no
            // duration.
            if (log.StartDateTimeUTC.HasValue && log.EndDateTimeUTC.HasValue)
            {
                log.ActiveTime = log.EndDateTimeUTC.Value - log.StartDateTimeUTC.Value;
            }

            return log;
        }
    }
}

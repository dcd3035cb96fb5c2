/*
 * Keeps log messages in a SQLite table, one row per message with a GUID id, the local time, the
 * kind as an integer and the text. Each public method builds SQL with named parameters and hands
 * it to Execute. Execute runs every statement under one lock on a fresh connection and first
 * creates the table if it is missing, so no setup call is needed before the first insert or
 * delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources.Filters;
using Daldevel.RemoteDesktopManager.Services;
using Mono.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The local application log kept in a database (LocalLog.db in the application's local directory) when the
    /// options record the log there: one row per message with its date and kind; rows can be deleted all, by id or
    /// by kind and date.
    /// </summary>
    public static class LocalLogManager
    {
        /// <summary>
        /// Taken by Execute around each statement, so the statements of this class run one at a
        /// time.
        /// </summary>
        private static readonly object sync = new object();

        private static string DatabaseFileName => Path.Combine(FileManager.LocalApplicationDirectory, "LocalLog.db");

        public static void DeleteAllLogs()
        {
            Execute("DELETE FROM LocalLog", null);
        }

        /// <summary>Deletes the records of the given kinds (all kinds when none is given) in the filter's date range.</summary>
        public static void DeleteLogs(LocalLogFilter filter, DateRangeSelectionType type)
        {
            var conditions = new List<string>();
            var parameters = new Dictionary<string, object>();

            // An empty kind list adds no condition, so every kind is deleted. Kinds are written as
            // their integer values, the form InsertLog stores.
            if (filter.Type.Count > 0)
            {
                conditions.Add("Type IN (" + string.Join(",", filter.Type.Select(t => ((int)t).ToString())) + ")");
            }

            if (filter.StartDate.HasValue)
            {
                // Only the day counts: a start of day D at 15:30 becomes D at midnight. With no
                // start date no date condition is added at all, and the end date is ignored.
                DateTime start = filter.StartDate.Value.Date;
                switch (type)
                {
                    case DateRangeSelectionType.Before:
                        conditions.Add("Date < @start");
                        parameters["@start"] = start;
                        break;
                    // After excludes the start day itself: for day D, rows from D+1 at midnight
                    // onwards are deleted.
                    case DateRangeSelectionType.After:
                        conditions.Add("Date >= @start");
                        parameters["@start"] = start.AddDays(1);
                        break;
                    case DateRangeSelectionType.On:
                        conditions.Add("Date >= @start AND Date < @end");
                        parameters["@start"] = start;
                        parameters["@end"] = start.AddDays(1);
                        break;
                    // Any other type is an inclusive range of whole days: start D and end D+2
                    // delete from D at midnight up to D+3 at midnight. With no end date only day D
                    // is deleted.
                    default:
                        conditions.Add("Date >= @start AND Date < @end");
                        parameters["@start"] = start;
                        parameters["@end"] = (filter.EndDate ?? filter.StartDate.Value).Date.AddDays(1);
                        break;
                }
            }

            // With no condition the statement deletes every row, as DeleteAllLogs does.
            string where = conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
            Execute("DELETE FROM LocalLog" + where, parameters);
        }

        public static void DeleteSelectedLogs(List<string> ids)
        {
            if (ids == null)
            {
                return;
            }

            // One statement, on its own connection, per id. An id that matches no row deletes
            // nothing.
            foreach (string id in ids)
            {
                Execute("DELETE FROM LocalLog WHERE ID = @id", new Dictionary<string, object> { { "@id", id } });
            }
        }

        public static void InsertLog(LocalLogType logType, string logMessage)
        {
            // The date is local time, the same scale as the midnight bounds in DeleteLogs. A null
            // message is stored as empty text.
            Execute(
                "INSERT INTO LocalLog (ID, Date, Type, Message) VALUES (@id, @date, @type, @message)",
                new Dictionary<string, object>
                {
                    { "@id", Guid.NewGuid().ToString() },
                    { "@date", DateTime.Now },
                    { "@type", (int)logType },
                    { "@message", logMessage ?? string.Empty },
                });
        }

        private static void Execute(string sql, Dictionary<string, object> parameters)
        {
            lock (sync)
            {
                // Creating the directory first lets SQLite create the database file on the first
                // call.
                Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFileName));
                using (var connection = new SqliteConnection("Data Source=" + DatabaseFileName))
                {
                    connection.Open();
                    using (var create = connection.CreateCommand())
                    {
                        // Runs before every statement, so a missing or deleted file gets its table
                        // back before the statement runs. It does nothing when the table exists.
                        create.CommandText = "CREATE TABLE IF NOT EXISTS LocalLog (ID TEXT PRIMARY KEY, Date DATETIME NOT NULL, Type INTEGER NOT NULL, Message TEXT)";
                        create.ExecuteNonQuery();
                    }

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }

                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}

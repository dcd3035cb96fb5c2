/*
 * Records and reads entry activity through the server client, reached by casting Parent to
 * RDMSConnectionDataSource, so a different Parent type makes every call throw
 * InvalidCastException. Reads turn the filter's local dates into UTC. A session's line is inserted
 * with the opening's result id, and its end is later matched to that line by the same id.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The entries' activity log kept by a Remote Desktop Manager Server: a session's line is sent to the server when
    /// it opens (with the session's result id as its id), its end when it closes, and an entry's lines are read back.
    /// </summary>
    public class RDMSLogSubDataSource : LogSubDataSource
    {
        public override bool IsSupported => true;

        private IRDMSClient Client => ((RDMSConnectionDataSource)Parent).Client;

        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            // UTC dates win over local ones, which are converted; a null filter sends an all-null
            // filter entity.
            return Client.GetLogEntries(new LogFilterEntity
            {
                ConnectionID = filter?.ConnectionID,
                FromDate = filter?.StartDateUTC ?? filter?.StartDate?.ToUniversalTime(),
                ToDate = filter?.EndDateUTC ?? filter?.EndDate?.ToUniversalTime(),
                Username = filter?.UserName,
            });
        }

        public override void LogConnectionClosed(LogConnectionClosedInfo log)
        {
            // Without a ResultID there is no server line to close, so nothing is sent; while
            // offline the end is dropped too.
            if (OfflineManager.IsOffline || log == null || string.IsNullOrEmpty(log.ResultID))
            {
                return;
            }

            // A missing end time falls back to local time, not UTC.
            Client.UpdateLogEntryEnd(log, log.EndDateTime ?? DateTime.Now, log.ClosePrompt);
        }

        protected override void InsertLog(LogConnectionOpenedInfo info)
        {
            Connection connection = info.Connection;
            // Username is the data source's signed-in user and LoggedUserName the operating system
            // account; a RepositoryID that does not parse as a Guid is sent as null.
            Client.AddLogEntry(new ConnectionLogEntity
            {
                ID = info.ResultID ?? Guid.NewGuid(),
                ConnectionID = connection?.ID,
                ConnectionName = GetConnectionName(connection),
                ConnectionTypeName = connection?.ConnectionType.ToString(),
                GroupName = GetConnectionGroup(connection),
                HostName = ConnectionTypeManager.GetHost(connection),
                RepositoryID = Guid.TryParse(info.RepositoryID, out Guid repositoryID) ? repositoryID : (Guid?)null,
                Message = info.Message,
                MessageType = (int?)info.ConnectionLogMessage,
                Comment = info.Comment,
                TicketNumber = info.TicketNumber,
                Prompt = info.Prompt,
                Username = Parent.Security.CurrentLoggedUserName,
                LoggedUserName = Environment.UserName,
                MachineName = Environment.MachineName,
                Application = "Remote Desktop Manager",
                StartDateTime = info.StartDateTime,
                StartDateTimeUTC = info.StartDateTimeUtc,
                IsEmbedded = info.IsEmbedded,
                ConnectionUsername = info.ConnectionUserName,
            });
        }
    }
}

/*
 * Serves connection logs and version history from Hub. Each per-connection method first finds the
 * connection through ConnectionManager and returns null when none is found. It then takes the
 * vault from the connection's RepositoryID and calls DaldevelHubDataSourceManager. An ApiException
 * is forwarded to the parent's handler and the method returns null. Logs are fetched whole and
 * filtered on the client by PassesFilter. Deleted-history and resurrect requests never reach Hub
 * and return an empty array or 0.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubLogSubDataSource : LogSubDataSource
    {
        public override bool IsCustomResurrectSupported => true;

        public override bool IsCustomRevertSupported => true;

        public override bool IsDeleteLogSupported => false;

        public override bool IsSupported => true;

        public override bool IsVersionHistoryDeleteSupported => false;

        public override bool IsVersionHistorySupported => true;

        /// <summary>
        /// Null when Parent is not a HubConnectionDataSource.
        /// </summary>
        protected HubConnectionDataSource DataSource => Parent as HubConnectionDataSource;

        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            Connection connection = GetConnectionFromID(connectionID);
            // An unknown connection gives null without any Hub request.
            if (connection is null)
            {
                return null;
            }

            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            try
            {
                return DaldevelHubDataSourceManager.GetConnectionHistories(dataSourceID, vaultID, connectionID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            return null;
        }

        public override string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            Connection connection = GetConnectionFromID(connectionID);
            if (connection is null)
            {
                return null;
            }

            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            try
            {
                // The int historyID selects the entry, and only its Data text is returned.
                return DaldevelHubDataSourceManager.GetConnectionHistory(dataSourceID, vaultID, connectionID, historyID).Data;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            return null;
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            // Always an empty array; no Hub request is made.
            return new ConnectionHistoryEntity[0];
        }

        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            Guid? connectionUuid = filter.ConnectionID;
            if (!connectionUuid.HasValue)
            {
                // Only connection-scoped logs are supported; a filter without ConnectionID returns
                // null.
                return null;
            }

            Guid connectionID = connectionUuid.Value;
            Connection connection = GetConnectionFromID(connectionID);
            if (connection is null)
            {
                return null;
            }

            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            try
            {
                // The full log list for the connection is downloaded and then narrowed locally
                // with PassesFilter.
                return DaldevelHubDataSourceManager.GetConnectionLogs(dataSourceID, vaultID, connectionID).ToList()
                    .Where(l => PassesFilter(l, filter)).ToArray();
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            return null;
        }

        public override int ResurrectEntries(ConnectionHistoryEntity[] connectionsEntities)
        {
            // Always reports zero entries restored.
            return 0;
        }

        public override void RevertEntry(ConnectionHistoryEntity history)
        {
            Guid dataSourceID = Parent.ID;

            // A history entry without a vault cannot be addressed, so the revert is skipped
            // silently.
            if (!history.RepositoryID.HasValue)
            {
                return;
            }

            // Unlike the other methods, this call has no ApiException handler, so a failing
            // restore reaches the caller.
            DaldevelHubDataSourceManager.RestoreEntry(dataSourceID, history.RepositoryID.Value, history.ConnectionID, history.ID);
        }

        private Connection GetConnectionFromID(Guid connectionID)
        {
            return ConnectionManager.FindConnection(connectionID);
        }

        private void HandleApiException(ApiException e)
        {
            if (Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }

        /// <summary>
        /// Each criterion applies only when both the filter and the log carry a value. A log with
        /// no start date passes a start-date bound. Text matching uses a case-sensitive Contains.
        /// Example: with filter StartDateUTC at 10:00, a log starting at 09:59 UTC is excluded. The
        /// UTC and local bounds are checked independently, so both must pass.
        /// </summary>
        private bool PassesFilter(ConnectionLogEntity log, LogFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Message) && !log.Message.Contains(filter.Message)) { return false; }
            if (!string.IsNullOrEmpty(filter.UserName) && !log.Username.Contains(filter.UserName)) { return false; }
            if (filter.StartDateUTC.HasValue && log.StartDateTimeUTC.HasValue && log.StartDateTimeUTC.Value < filter.StartDateUTC.Value) { return false; }
            if (filter.EndDateUTC.HasValue && log.EndDateTimeUTC.HasValue && log.EndDateTimeUTC.Value > filter.EndDateUTC.Value) { return false; }
            if (filter.StartDate.HasValue && log.StartDateTime.HasValue && log.StartDateTime.Value < filter.StartDate.Value) { return false; }
            if (filter.EndDate.HasValue && log.EndDateTime.HasValue && log.EndDateTime.Value > filter.EndDate.Value) { return false; }
            return true;
        }
    }
}

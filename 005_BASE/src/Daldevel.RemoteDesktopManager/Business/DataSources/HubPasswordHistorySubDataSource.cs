/*
 * Reads and clears password history kept on Hub for a connection, addressed by data source, the
 * connection's vault and the connection ID. Clearing calls ClearConnectionHistory, in line with
 * ArePasswordAndEntryHistoriesLinked being true. After a handled ApiException, both read methods
 * fall back to the base implementation instead of returning null.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPasswordHistorySubDataSource : PasswordHistorySubDataSource
    {
        public override bool AllowClearHistory => true;

        public override bool ArePasswordAndEntryHistoriesLinked => true;

        public override bool IsRemote => true;

        public override void ClearPasswordHistory(Connection connection)
        {
            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            // Clearing password history clears the connection's history on Hub.
            try { DaldevelHubDataSourceManager.ClearConnectionHistory(dataSourceID, vaultID, connection.ID); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override PasswordHistory[] Get(Connection connection)
        {
            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            try { return DaldevelHubDataSourceManager.GetConnectionPasswordHistory(dataSourceID, vaultID, connection.ID); }
            catch (ApiException e) { HandleApiException(e); }
            // After the exception is handled, the base class result is returned.
            return base.Get(connection);
        }

        public override PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            // passwordListItemId selects the history of one item in the connection's password
            // list.
            try { return DaldevelHubDataSourceManager.GetPasswordListPasswordHistory(dataSourceID, vaultID, connection.ID, passwordListItemId); }
            catch (ApiException e) { HandleApiException(e); }
            // The fallback is base.Get(connection), the whole-connection base result, not one
            // narrowed to passwordListItemId.
            return base.Get(connection);
        }

        private void HandleApiException(ApiException e)
        {
            if (Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }
    }
}

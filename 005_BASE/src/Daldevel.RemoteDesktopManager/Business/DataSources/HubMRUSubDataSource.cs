/*
 * Keeps the most-recently-used connection list on Hub, per data source and per user (IsRemote is
 * true). Each operation first gets the current user through Parent.Security and does nothing when
 * there is none; GetMRUs returns an empty list in that case. Adding also needs the vault from the
 * connection's RepositoryID. Clearing and reading use only the data source and the user. An
 * ApiException goes to the parent's handler. GetMRUs then returns an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubMRUSubDataSource : MRUSubDataSource
    {
        public override bool IsRemote { get => true; }

        public override void AddMRU(Connection connection)
        {
            Guid dataSourceID = Parent.ID;
            var user = Parent.Security.GetUser();
            // No user means there is no account ID to record against, so the add is skipped.
            if (user == null) return;
            Guid userEntityID = user.UserAccount.ID;

            // The vault is taken from the connection itself, so entries from different vaults
            // share one per-user list.
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            try { DaldevelHubDataSourceManager.AddRecentlyUsed(dataSourceID, vaultID, userEntityID, connection); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override void ClearMRUs()
        {
            Guid dataSourceID = Parent.ID;
            var user = Parent.Security.GetUser();
            if (user == null) return;
            Guid userEntityID = user.UserAccount.ID;

            try { DaldevelHubDataSourceManager.ClearRecentlyUsed(dataSourceID, userEntityID); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override List<MRUConnection> GetMRUs()
        {
            Guid dataSourceID = Parent.ID;
            var user = Parent.Security.GetUser();
            if (user == null) return new List<MRUConnection>();
            Guid userEntityID = user.UserAccount.ID;

            try { return DaldevelHubDataSourceManager.GetRecentlyUsed(dataSourceID, userEntityID); }
            catch (ApiException e) { HandleApiException(e); }
            // Reached after a handled ApiException; callers always get a list, never null.
            return new List<MRUConnection>();
        }

        private void HandleApiException(ApiException e)
        {
            if(Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }
    }
}

/*
 * Handbook page operations for a Hub data source, forwarded to DaldevelHubDataSourceManager. Each
 * write call gathers three IDs: the data source ID from Parent, the connection ID parsed from the
 * page's string ConnectionID, and the vault ID from the matching connection's RepositoryID. An
 * ApiException goes to the parent's handler when the parent implements IHubApiExceptionHandler and
 * is dropped otherwise. Read methods then return null instead of data. Search is declared
 * unsupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubHandbookSubDataSource : HandbookSubDataSource
    {
        public override bool IsSupported => true;

        public override bool SearchSupported => false;

        public override void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
            Guid dataSourceID = Parent.ID;
            // Guid.Parse throws FormatException on a malformed ID. Only ApiException is caught
            // below, so that error reaches the caller.
            Guid connectionID = Guid.Parse(handbook.ConnectionID);
            // The vault comes from the connection's stored RepositoryID, not from the handbook
            // page, so the page is always addressed in its connection's vault.
            Guid vaultID = Guid.Parse(GetConnectionFromID(connectionID).RepositoryID);

            try { DaldevelHubDataSourceManager.CreateHandbookPage(dataSourceID, vaultID, connectionID, handbook); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
            Guid dataSourceID = Parent.ID;
            Guid connectionID = Guid.Parse(handbook.ConnectionID);
            Guid vaultID = Guid.Parse(GetConnectionFromID(connectionID).RepositoryID);
            // The page's own ID identifies which page to delete within that connection.
            Guid handbookID = Guid.Parse(handbook.ID);

            try { DaldevelHubDataSourceManager.DeleteHandbookPage(dataSourceID, vaultID, connectionID, handbookID); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
            Guid dataSourceID = Parent.ID;
            Guid connectionID = Guid.Parse(handbookPageHistory.ConnectionID);
            Guid vaultID = Guid.Parse(GetConnectionFromID(connectionID).RepositoryID);
            Guid handbookID = Guid.Parse(handbookPageHistory.ConnectionHandbookPageID);
            // The version picks the single history entry to delete for that page.
            int version = handbookPageHistory.Version;
            
            try { DaldevelHubDataSourceManager.DeleteHandbookPageHistory(dataSourceID, vaultID, connectionID, handbookID, version); }
            catch (ApiException e) { HandleApiException(e); }
        }

        public override ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);
            
            // The connection is passed in directly, so no lookup through ConnectionManager is
            // needed here. The connection's Guid ID is used as is.
            try { return DaldevelHubDataSourceManager.GetHandbookPages(dataSourceID, vaultID, connection.ID).ToArray(); }
            catch (ApiException e) { HandleApiException(e); }
            // Reached only after an ApiException has been handled; callers get null, not an empty
            // array.
            return null;
        }

        public override ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            Guid dataSourceID = Parent.ID;
            Guid vaultID = Guid.Parse(connection.RepositoryID);

            ConnectionHandbookPage[] pages = GetHandbookPages(connection);
            // Null means the page fetch already failed and its error was handled, so no per-page
            // history requests are made.
            if (pages == null)
            {
                return null;
            }

            try
            {
                List<ConnectionHandbookPageHistory> histories = new List<ConnectionHandbookPageHistory>();
                // One request per page, concatenated in page order. For example, three pages lead
                // to three history calls. An ApiException on the second call discards the first
                // page's histories and the method returns null.
                foreach (ConnectionHandbookPage page in pages)
                {
                    ConnectionHandbookPageHistory[] pageHistories = DaldevelHubDataSourceManager.GetHandbookPageHistories(dataSourceID, vaultID, connection.ID, Guid.Parse(page.ID));
                    histories.AddRange(pageHistories);
                }
                return histories.ToArray();
            }
            catch (ApiException e) { HandleApiException(e); }
            return null;
        }

        public override void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
            Guid dataSourceID = Parent.ID;
            Guid connectionID = Guid.Parse(handbookPage.ConnectionID);
            Guid vaultID = Guid.Parse(GetConnectionFromID(connectionID).RepositoryID);

            try { DaldevelHubDataSourceManager.UpdateHandbookPage(dataSourceID, vaultID, connectionID, handbookPage); }
            catch (ApiException e) { HandleApiException(e); }
        }

        private Connection GetConnectionFromID(Guid connectionID)
        {
            // The lookup goes through the global ConnectionManager, not through this data source.
            return ConnectionManager.FindConnection(connectionID);
        }

        private void HandleApiException(ApiException e)
        {
            // When Parent does not implement the handler interface, the exception is silently
            // dropped.
            if (Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }
    }
}

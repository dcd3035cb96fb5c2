/*
 * Builds password history lists for a hub personal vault connection from the stored revisions of
 * the entry. Get and GetForPasswordList each pass a converter to GetHistories, which fetches the
 * revisions for the parent data source and the connection. Each revision's data is turned back
 * into a Connection, and only the passwords that changed from one kept revision to the next are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalPasswordHistorySubDataSource : PasswordHistorySubDataSource
    {
        public override bool AllowClearHistory => false;

        public override bool IsRemote => true;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;

        public override PasswordHistory[] Get(Connection connection)
        {
            return GetHistories(connection, history =>
            {
                // Each revision carries the full entry data, so it is rebuilt as a Connection to
                // read who changed it, when, and what its password was.
                var historyConnection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(Parent.ID, history.Data);
                var ph = new PasswordHistory();

                ph.ItemID = historyConnection.ID.ToString();
                ph.LoggedModifiedBy = historyConnection.UpdatedBy;
                ph.ModifiedBy = historyConnection.UpdatedBy;
                ph.ModifiedDateTimeString = historyConnection.UpdateDateTimeString;
                ph.Password = ConnectionManager.ExtractPassword(historyConnection, true);
                
                return ph;
            });
        }

        public override PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            return GetHistories(connection, history =>
            {
                var historyConnection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(Parent.ID, history.Data);
                // If the revision has no password list item with this ID, the history entry gets a
                // null password and GetHistories drops it.
                var passwordListItem = historyConnection.Credentials.PasswordList.FirstOrDefault(item => item.Id == passwordListItemId);

                var ph = new PasswordHistory();

                ph.ItemID = historyConnection.ID.ToString();
                ph.LoggedModifiedBy = historyConnection.UpdatedBy;
                ph.ModifiedBy = historyConnection.UpdatedBy;
                ph.ModifiedDateTimeString = historyConnection.UpdateDateTimeString;
                ph.Password = passwordListItem?.Password;
                
                return ph;
            });
        }

        private PasswordHistory[] GetHistories(Connection connection, Func<EntryHistory, PasswordHistory> convert)
        {
            List<PasswordHistory> l = new List<PasswordHistory>();
            var histories = DaldevelHubPersonalDataSourceManager.GetConnectionHistory(Parent.ID, connection.ID);
            foreach (var history in histories)
            {
                var ph = convert(history);
                // Empty passwords are skipped, and a revision is kept only when its password
                // differs from the last one kept, so runs of equal passwords collapse. For
                // example, passwords A, A, empty, B, A in revision order give A, B, A.
                if (!string.IsNullOrEmpty(ph.Password))
                {
                    if (l.Count == 0 || l.Last().Password != ph.Password)
                        l.Add(ph);
                }
            }
            return l.ToArray();
        }
    }
}

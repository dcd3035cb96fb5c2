/*
 * Keeps the most-recently-used connection list on the Hub Personal service rather than on the
 * local machine, which IsRemote reports. Adding, clearing and reading each forward to
 * DaldevelHubPersonalDataSourceManager, keyed by the parent data source's ID.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalMRUSubDataSource : MRUSubDataSource
    {
        public override bool IsRemote => true;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;

        public override void AddMRU(Connection connection)
        {
            DaldevelHubPersonalDataSourceManager.AddRecentlyUsed(DataSource.ID, connection);
        }

        public override void ClearMRUs()
        {
            DaldevelHubPersonalDataSourceManager.ClearRecentlyUsed(DataSource.ID);
        }

        public override List<MRUConnection> GetMRUs()
        {
            return DaldevelHubPersonalDataSourceManager.GetRecentlyUsed(DataSource.ID);
        }
    }
}

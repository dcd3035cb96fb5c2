using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class OfflineManager
    {
        /// <summary>The entries of the data source's offline cache (none when offline use is not allowed or there is no cache).</summary>
        public static Connection[] LoadConnections(BaseConnectionDataSource dataSource)
        {
            return PreloadConnections(dataSource).ToArray();
        }

        /// <summary>
        /// Sends the offline edits to the data source. With <paramref name="confirm"/> the user reviews them first and
        /// chooses which to keep; without it every change comes to the review already accepted.
        /// </summary>
        public static bool SyncOfflineChanges(IEnumerable<OfflineChange> changes, bool confirm)
        {
            // A null sequence becomes an empty list, so the sync below still runs, with no
            // changes.
            List<OfflineChange> list = changes?.ToList() ?? new List<OfflineChange>();
            if (!confirm)
            {
                // Every change is marked accepted, so nothing is dropped from the sync without
                // review.
                list.ForEach(change => change.Accept = true);
            }

            return SyncOfflineChanges(list);
        }
    }
}

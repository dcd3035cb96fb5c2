/*
 * Default most-recently-used list for data sources without one. Adding and clearing do nothing,
 * GetMRUs returns a new empty list on each call, and the source reports itself as not remote.
 */
using System.Collections.Generic;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Class containing generic Most recently used implementation
    /// </summary>
    public class MRUSubDataSource : SubDataSource
    {
        public virtual bool IsRemote => false;

        public virtual void AddMRU(Connection connection)
        {
        }

        public virtual List<MRUConnection> GetMRUs()
        {
            return new List<MRUConnection>();
        }

        public virtual void ClearMRUs()
        {
        }
    }
}

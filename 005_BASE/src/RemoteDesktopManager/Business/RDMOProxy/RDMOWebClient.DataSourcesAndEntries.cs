using System;
using System.Net.Http;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public partial class RDMOWebClient
    {
        /// <summary>Removes an entry from an online database.</summary>
        public void DeleteConnection(string dataSourceID, Guid connectionID)
        {
            // The ID is escaped as one path segment ("a b/c" becomes "a%20b%2Fc"). A null ID is
            // sent as an empty segment.
            Send<object>(HttpMethod.Delete, "datasources/" + Uri.EscapeDataString(dataSourceID ?? string.Empty) + "/entries/" + connectionID, null);
        }

        /// <summary>The entries of an online database, each serialized as XML.</summary>
        public RDMOEntryData[] GetConnections(string dataSourceID)
        {
            // Never returns null: a null reply becomes an empty array.
            return Send<RDMOEntryData[]>(HttpMethod.Get, "datasources/" + Uri.EscapeDataString(dataSourceID ?? string.Empty) + "/entries", null) ?? new RDMOEntryData[0];
        }

        /// <summary>The online databases the account can open.</summary>
        public RDMODataSourceInfo[] GetDataSources()
        {
            return Send<RDMODataSourceInfo[]>(HttpMethod.Get, "datasources", null) ?? new RDMODataSourceInfo[0];
        }

        /// <summary>Adds or replaces an entry of an online database.</summary>
        public void SaveConnection(string dataSourceID, RDMOEntryData entry)
        {
            // entry must not be null. Its ID is appended without escaping.
            Send<object>(HttpMethod.Put, "datasources/" + Uri.EscapeDataString(dataSourceID ?? string.Empty) + "/entries/" + entry.ID, entry);
        }

        /// <summary>The data source files kept in the account's online drive.</summary>
        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            return Send<RDMODriveDataSourceInfo[]>(HttpMethod.Get, "drive/datasources", null) ?? new RDMODriveDataSourceInfo[0];
        }
    }
}

using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public partial class DataSourceSettingsEntity
    {
        /// <summary>The entries that changed since the cache version the client gave (all of them when it gave none).</summary>
        public ConnectionInfoEntity[] Connections { get; set; }

        /// <summary>The id and version of the server's entry cache these entries belong to.</summary>
        public string ConnectionCacheID { get; set; }

        /// <summary>
        /// The cache version as raw bytes. Together with ConnectionCacheID it says which cache
        /// state these entries match.
        /// </summary>
        public byte[] Version { get; set; }
    }
}

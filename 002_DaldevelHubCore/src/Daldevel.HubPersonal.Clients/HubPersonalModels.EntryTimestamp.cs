using System;

namespace Daldevel.HubPersonal.Clients
{
    public partial class Entry
    {
        /// <summary>When the entry was last changed (for a deleted entry: when it was deleted), as the server sends it.</summary>
        public DateTimeOffset Timestamp { get; set; }
    }
}

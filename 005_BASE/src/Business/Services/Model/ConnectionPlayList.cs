/*
 * Serializable named list of entry IDs, with a copy method and the name as its display text.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A named list of entries opened together.</summary>
    [Serializable]
    public class ConnectionPlayList
    {
        public string Name { get; set; } = string.Empty;

        public List<Guid> ConnectionIDs { get; set; } = new List<Guid>();

        public ConnectionPlayList Clone()
        {
            // A new list, so adding or removing IDs on the copy leaves this playlist unchanged.
            return new ConnectionPlayList { Name = this.Name, ConnectionIDs = new List<Guid>(this.ConnectionIDs) };
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}

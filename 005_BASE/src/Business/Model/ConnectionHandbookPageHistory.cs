/*
 * Holds one saved version of a handbook page: its name and text with a version number and history
 * type, and who changed it and when. Its texts start empty rather than null, and it shows as its
 * name.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    // A former version of a handbook page.
    [Serializable]
    public class ConnectionHandbookPageHistory
    {
        public string ConnectionID { get; set; } = string.Empty;

        public string ConnectionHandbookPageID { get; set; } = string.Empty;

        public int Version { get; set; }

        // "i" for the inserted (first) version, "u" for updates.
        public string HistoryType { get; set; } = string.Empty;

        public bool IsRevertable { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Data { get; set; } = string.Empty;

        /// <summary>
        /// No default is set, so an unread date stays DateTime.MinValue.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        public string ModifiedUsername { get; set; } = string.Empty;

        public string ModifiedLoggedUsername { get; set; } = string.Empty;

        public override string ToString()
        {
            return this.Name;
        }
    }
}

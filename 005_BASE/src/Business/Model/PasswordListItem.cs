/*
 * Holds one credential line of a password list: host, user, domain, password, description, an
 * expiration flag and date, and a sort priority.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // One line of a password list credential entry.
    [Serializable]
    public partial class PasswordListItem
    {
        /// <summary>
        /// Each new item gets its own GUID text as Id, and every string member starts empty rather
        /// than null.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Host { get; set; } = string.Empty;

        public string User { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Expire { get; set; }

        public DateTime ExpirationDateTime { get; set; }

        public int SortPriority { get; set; }
    }
}

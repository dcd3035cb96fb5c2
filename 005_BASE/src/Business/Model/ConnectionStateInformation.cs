using System;

namespace Daldevel.RemoteDesktopManager.Business.Results
{
    // Server-side state of an entry: checked out, locked for edit or running, by whom and where.
    public class ConnectionStateInformation
    {
        public Guid ConnectionID { get; set; }

        public ConnectionStateType State { get; set; }

        public Guid UserID { get; set; }

        public string MachineName { get; set; } = string.Empty;

        // When the state ends by itself (UTC); null when it does not expire.
        public DateTime? ExpirationDate { get; set; }
    }
}

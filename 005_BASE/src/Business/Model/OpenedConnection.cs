using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // A session found opened (by this application or an external program).
    public class OpenedConnection
    {
        public OpenedConnection()
        {
            this.Title = string.Empty;
            this.StartTime = DateTime.Now;
        }

        public OpenedConnection(Guid connectionID, string title, DateTime startTime)
        {
            this.ConnectionID = connectionID;
            this.Title = title ?? string.Empty;
            this.StartTime = startTime;
        }

        // Entry of the session; Guid.Empty when the session was not opened from an entry.
        public Guid ConnectionID { get; set; }

        public string Title { get; set; }

        public DateTime StartTime { get; set; }

        public override string ToString()
        {
            return this.Title;
        }
    }
}

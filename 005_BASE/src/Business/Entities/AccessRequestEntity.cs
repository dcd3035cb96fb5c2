/*
 * Holds one temporary access request to an entry: who asked, what for, for how long, and the
 * approver's answer. Durations are stored as whole minutes, and the two display properties turn
 * them into short text through FormatDuration.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A request for temporary access to an entry, and its answer.</summary>
    [Serializable]
    public partial class AccessRequestEntity
    {
        public DateTime? AuthorizationExpirationDate { get; set; }

        public string AuthorizationMessage { get; set; }

        /// <summary>The granted duration, in minutes.</summary>
        public int AuthorizedDuration { get; set; }

        public string AuthorizedDurationDisplay => FormatDuration(this.AuthorizedDuration);

        public string ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ID { get; set; }

        public bool Locked { get; set; }

        public string LockedByID { get; set; }

        public AccessRequestAction RequestedAction { get; set; }

        public DateTime RequestedDate { get; set; }

        /// <summary>The asked duration, in minutes.</summary>
        public int RequestedDuration { get; set; }

        public string RequestedDurationDisplay => FormatDuration(this.RequestedDuration);

        public DateTime RequestedExpirationDate { get; set; }

        public string RequestedLoggedUserName { get; set; }

        /// <summary>The user or role the request is addressed to.</summary>
        public string RequestedToID { get; set; }

        public string RequestedUserID { get; set; }

        public string RequestMessage { get; set; }

        public AccessRequestStatus Status { get; set; }

        /// <summary>
        /// Zero or negative minutes give an empty string. From one day up, it shows whole days,
        /// adding hours and minutes unless both are zero. Example: 1500 gives "1 d 1 h 0 min" and
        /// 2880 gives "2 d".
        /// </summary>
        private static string FormatDuration(int minutes)
        {
            if (minutes <= 0)
            {
                return string.Empty;
            }

            var span = TimeSpan.FromMinutes(minutes);
            if (span.TotalDays >= 1)
            {
                return span.Hours == 0 && span.Minutes == 0 ? $"{(int)span.TotalDays} d" : $"{(int)span.TotalDays} d {span.Hours} h {span.Minutes} min";
            }

            // Under a day: 90 gives "1 h 30 min", 120 gives "2 h" and 45 gives "45 min".
            return span.TotalHours >= 1 ? (span.Minutes == 0 ? $"{(int)span.TotalHours} h" : $"{(int)span.TotalHours} h {span.Minutes} min") : $"{span.Minutes} min";
        }
    }
}

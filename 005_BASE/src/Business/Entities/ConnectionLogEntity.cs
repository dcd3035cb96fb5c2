using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>One line of an entry's activity log: a session opened and closed, or another logged action.</summary>
    [Serializable]
    public class ConnectionLogEntity
    {
        /// <summary>Time the session was active (focused), when the data source records it.</summary>
        public TimeSpan? ActiveTime { get; set; }

        [XmlIgnore]
        public string ActiveTimeText => FormatTimeSpan(this.ActiveTime);

        public string Application { get; set; }

        public bool CanModify { get; set; } = true;

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        public Guid? ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionTypeName { get; set; }

        /// <summary>The user name the session was opened with.</summary>
        public string ConnectionUsername { get; set; }

        /// <summary>The time between the start and the end of the session; null while it is still open.</summary>
        [XmlIgnore]
        public TimeSpan? Duration => this.EndDateTime.HasValue && this.StartDateTime.HasValue && this.EndDateTime >= this.StartDateTime
            ? this.EndDateTime.Value - this.StartDateTime.Value
            : (TimeSpan?)null;

        [XmlIgnore]
        public string DurationText => FormatTimeSpan(this.Duration);

        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUTC { get; set; }

        public string GroupName { get; set; }

        public string HostName { get; set; }

        public Guid ID { get; set; }

        public bool? IsEmbedded { get; set; }

        /// <summary>The data source user who opened the session.</summary>
        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string ManualClosedBy { get; set; }

        public DateTime? ManualEndDateTime { get; set; }

        public string Message { get; set; }

        /// <summary>The <c>ConnectionLogMessage</c> of the line as a number.</summary>
        public int? MessageType { get; set; }

        public string Prompt { get; set; }

        public Guid? RecordingID { get; set; }

        public Guid? RepositoryID { get; set; }

        public DateTime? StartDateTime { get; set; }

        public DateTime? StartDateTimeUTC { get; set; }

        public string TicketNumber { get; set; }

        public string Username { get; set; }

        public string Version { get; set; }

        /// <summary>The value of the property named <paramref name="propertyName"/>, for list columns bound by name.</summary>
        public object GetPropertyValue(string propertyName)
        {
            var property = string.IsNullOrEmpty(propertyName) ? null : this.GetType().GetProperty(propertyName);
            return property?.GetValue(this, null);
        }

        private static string FormatTimeSpan(TimeSpan? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            var span = value.Value;
            return span.Days > 0
                ? string.Format("{0}.{1:00}:{2:00}:{3:00}", span.Days, span.Hours, span.Minutes, span.Seconds)
                : string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
        }
    }
}

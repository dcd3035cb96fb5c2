using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    // One former password of an entry (or of a password list item).
    public class PasswordHistory
    {
        private DateTime modifiedDateTime;
        private string modifiedDateTimeString = string.Empty;

        // Identifies the history record at the data source (version number on the Hub).
        public string ItemID { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        // Shown in clear in the history list.
        public bool IsRevealed { get; set; }

        public string ModifiedBy { get; set; } = string.Empty;

        public string LoggedModifiedBy { get; set; } = string.Empty;

        public DateTime ModifiedDateTime
        {
            get => this.modifiedDateTime;
            set
            {
                this.modifiedDateTime = value;
                this.modifiedDateTimeString = value == default(DateTime) ? string.Empty : value.ToString(CultureInfo.CurrentCulture);
            }
        }

        // The date as text; setting a text that parses as a date also sets ModifiedDateTime.
        [XmlIgnore]
        public string ModifiedDateTimeString
        {
            get => this.modifiedDateTimeString;
            set
            {
                this.modifiedDateTimeString = value ?? string.Empty;
                if (DateTime.TryParse(this.modifiedDateTimeString, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed)
                    || DateTime.TryParse(this.modifiedDateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    this.modifiedDateTime = parsed;
                }
            }
        }
    }
}

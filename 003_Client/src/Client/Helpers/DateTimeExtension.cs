using System;
using System.Globalization;

namespace Client.Helpers
{
    public static class DateTimeExtension
    {
        /// <summary>The date and time as the user's culture writes them (general, long time); empty when there is none.</summary>
        public static string ToText(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToText() : string.Empty;
        }

        public static string ToText(this DateTime value)
        {
            return value == DateTime.MinValue ? string.Empty : value.ToString("G", CultureInfo.CurrentCulture);
        }
    }
}

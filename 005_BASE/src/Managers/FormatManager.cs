using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Text forms of dates, times, durations and sizes, in the current culture.</summary>
    public static class FormatManager
    {
        private static readonly string[] byteUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        private static DateTimeFormatInfo DateFormat => CultureInfo.CurrentCulture.DateTimeFormat;

        public static string FormatDate(DateTime dateTime)
        {
            return dateTime.ToString(DateFormat.ShortDatePattern, CultureInfo.CurrentCulture);
        }

        public static string FormatTime(DateTime dateTime)
        {
            return dateTime.ToString(DateFormat.LongTimePattern, CultureInfo.CurrentCulture);
        }

        /// <summary>The pattern of a date followed by its time (short date, long time).</summary>
        public static string GetDateTimeFormat()
        {
            return DateFormat.ShortDatePattern + " " + DateFormat.LongTimePattern;
        }

        /// <summary>A number of bytes in the largest unit that keeps it at 1 or more (1024 bytes a kilobyte).</summary>
        public static string FormatByteToString(long bytes)
        {
            // A negative size is scaled like a positive one; its sign is put back in the return.
            double value = Math.Abs((double)bytes);
            int unit = 0;
            // Scaling stops at PB, so 2^60 bytes gives "1024 PB".
            while (value >= 1024 && unit < byteUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            // Bytes are shown whole and larger units with up to two decimals: 1536 gives "1.5 KB"
            // and 1000 gives "1000 B".
            string number = unit == 0 ? value.ToString("0", CultureInfo.CurrentCulture) : value.ToString("0.##", CultureInfo.CurrentCulture);
            return (bytes < 0 ? "-" : string.Empty) + number + " " + byteUnits[unit];
        }

        /// <summary>The time gone since <paramref name="since"/> (years, months and, with <paramref name="includeDays"/> or when under a month, days).</summary>
        public static string GetAge(DateTime since, bool includeDays)
        {
            // Only the dates count, so the time of day never changes the result. A future date
            // gives an empty string.
            return FormatSpan(since.Date, DateTime.Today, includeDays);
        }

        /// <summary>The time left until <paramref name="until"/>; "Expired" once it is past.</summary>
        public static string GetRemaining(DateTime until, bool includeDays)
        {
            // Today itself is not expired and gives "0 days".
            if (until.Date < DateTime.Today)
            {
                return "Expired";
            }

            return FormatSpan(DateTime.Today, until.Date, includeDays);
        }

        private static string FormatSpan(DateTime from, DateTime to, bool includeDays)
        {
            if (to < from)
            {
                // A reversed span gives an empty string.
                return string.Empty;
            }

            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            // A month counts only once its day of the month is reached. From 15 Jan to 10 Mar, 2
            // calendar months become 1, and the days are 10 Mar minus 15 Feb, which is 23.
            if (to.Day < from.Day)
            {
                months--;
            }

            int years = months / 12;
            months %= 12;
            int days = (int)(to - from.AddYears(years).AddMonths(months)).TotalDays;

            string text = string.Empty;
            if (years > 0)
            {
                text = Plural(years, "year");
            }

            if (months > 0)
            {
                text = Join(text, Plural(months, "month"));
            }

            // Days are shown when asked for or when the span is under a month. Zero days are shown
            // only when nothing else is, giving "0 days".
            if ((includeDays || (years == 0 && months == 0)) && (days > 0 || text.Length == 0))
            {
                text = Join(text, Plural(days, "day"));
            }

            return text;
        }

        private static string Join(string text, string part)
        {
            return text.Length == 0 ? part : text + ", " + part;
        }

        private static string Plural(int count, string unit)
        {
            return count.ToString(CultureInfo.CurrentCulture) + " " + unit + (count == 1 ? string.Empty : "s");
        }
    }
}

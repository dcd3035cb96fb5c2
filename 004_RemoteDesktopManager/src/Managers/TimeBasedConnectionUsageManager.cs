using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Time-based access of entries: on which days (week days, week-end days or chosen days) and between which hours
    /// an entry may be opened, in the data source's time zone. A rule left to inherit takes the data source's rule.
    /// </summary>
    public static class TimeBasedConnectionUsageManager
    {
        /// <summary>
        /// Whether the entry may be used at <paramref name="currentUtcTime"/> (the server's time, or this computer's
        /// clock when <paramref name="isOffline"/>; the rules are the same).
        /// </summary>
        public static bool HasAccess(TimeBasedUsageSettings entrySettings, TimeBasedUsageSettings dataSourceSettings, DateTime currentUtcTime, bool isOffline)
        {
            TimeBasedUsageSettings days = entrySettings;
            if (days == null || days.TimeBasedUsageDays == TimeBasedConnectionUsageDays.InheritDays)
            {
                days = dataSourceSettings;
            }

            TimeBasedUsageSettings hours = entrySettings;
            if (hours == null || hours.TimeBasedUsageHours == TimeBasedConnectionUsageHours.InheritHours)
            {
                hours = dataSourceSettings;
            }

            TimeZoneInfo timeZone = DataSourceService.DataSourceSettings?.SelectedTimeZone ?? TimeZoneInfo.Local;
            DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(currentUtcTime, DateTimeKind.Utc), timeZone);
            return IsDayAllowed(days, localTime.DayOfWeek) && IsTimeAllowed(hours, localTime.TimeOfDay);
        }

        private static bool IsDayAllowed(TimeBasedUsageSettings settings, DayOfWeek day)
        {
            if (settings == null)
            {
                return true;
            }

            bool isWeekend = day == DayOfWeek.Saturday || day == DayOfWeek.Sunday;
            switch (settings.TimeBasedUsageDays)
            {
                case TimeBasedConnectionUsageDays.Weekdays:
                    return !isWeekend;
                case TimeBasedConnectionUsageDays.Weekends:
                    return isWeekend;
                case TimeBasedConnectionUsageDays.Custom:
                    // SelectedDayOfWeek holds Days flags: Sunday = 1, Monday = 2, ... Saturday = 64.
                    int flag = 1 << (int)day;
                    return (settings.SelectedDayOfWeek & flag) == flag;
                default:
                    return true;
            }
        }

        private static bool IsTimeAllowed(TimeBasedUsageSettings settings, TimeSpan time)
        {
            if (settings == null || settings.TimeBasedUsageHours != TimeBasedConnectionUsageHours.Custom)
            {
                return true;
            }

            if (!DateTime.TryParse(settings.TimeBasedUsageStartTime, out DateTime start) || !DateTime.TryParse(settings.TimeBasedUsageEndTime, out DateTime end))
            {
                // A rule that cannot be read grants nothing.
                return false;
            }

            TimeSpan from = start.TimeOfDay;
            TimeSpan to = end.TimeOfDay;
            return from <= to
                ? time >= from && time <= to
                : time >= from || time <= to; // Over midnight, e.g. 11 PM to 6 AM.
        }
    }
}

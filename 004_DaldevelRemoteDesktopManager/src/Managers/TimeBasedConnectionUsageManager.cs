using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Tells whether an entry may be opened now under its time-based usage rule (days of the
    /// week and hours), read in the data source's time zone, or the local one when offline.
    /// </summary>
    public static class TimeBasedConnectionUsageManager
    {
        /// <summary>
        /// The entry's rule applies; an entry that inherits both days and hours takes the data
        /// source's rule. No rule means access.
        /// </summary>
        public static bool HasAccess(TimeBasedUsageSettings settings, TimeBasedUsageSettings dataSourceSettings, DateTime currentUtcTime, bool isOffline)
        {
            if (settings == null || (settings.TimeBasedUsageDays == TimeBasedConnectionUsageDays.Inherit && settings.TimeBasedUsageHours == TimeBasedConnectionUsageHours.Inherit))
            {
                settings = dataSourceSettings;
            }

            if (settings == null)
            {
                return true;
            }

            TimeZoneInfo timeZone = isOffline ? TimeZoneInfo.Local : BusinessManager.DataSourceService.DataSourceSettings.SelectedTimeZone;
            DateTime currentTime = TimeZoneInfo.ConvertTimeFromUtc(currentUtcTime, timeZone);

            bool usageDaysCondition = true;
            bool usageHourCondition = true;

            switch (settings.TimeBasedUsageDays)
            {
                case TimeBasedConnectionUsageDays.Weekdays:
                    usageDaysCondition = currentTime.DayOfWeek != DayOfWeek.Saturday && currentTime.DayOfWeek != DayOfWeek.Sunday;
                    break;
                case TimeBasedConnectionUsageDays.Weekend:
                    usageDaysCondition = currentTime.DayOfWeek == DayOfWeek.Saturday || currentTime.DayOfWeek == DayOfWeek.Sunday;
                    break;
                case TimeBasedConnectionUsageDays.SelectedDays:
                    // Same day test as SecurityManager's time-based user access.
                    usageDaysCondition = (settings.SelectedDayOfWeek & (1 << (int)currentTime.DayOfWeek)) != 0;
                    break;
            }

            if (settings.TimeBasedUsageHours == TimeBasedConnectionUsageHours.SpecificTimeUsage
                && DateTime.TryParse(settings.TimeBasedUsageStartTime, out DateTime startTime)
                && DateTime.TryParse(settings.TimeBasedUsageEndTime, out DateTime endTime))
            {
                // A start after the end is a window that goes past midnight.
                usageHourCondition = startTime < endTime
                    ? currentTime >= startTime && currentTime <= endTime
                    : currentTime <= startTime && currentTime <= endTime || currentTime >= startTime && currentTime >= endTime;
            }

            return usageDaysCondition && usageHourCondition;
        }
    }
}

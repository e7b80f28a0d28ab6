using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// Day and month bounds; a day ends at 23:59:59, so the bound stays within the day in SQL
    /// date types of second precision.
    /// </summary>
    public static class DateUtils
    {
        public static DateTime? ConvertLocalTimeToUtc(DateTime? localTime)
        {
            if (localTime == null)
            {
                return null;
            }

            return DateTime.SpecifyKind(localTime.Value, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime? ConvertUtcToLocalTime(this DateTime? utcTime)
        {
            if (utcTime == null)
            {
                return null;
            }

            return DateTime.SpecifyKind(utcTime.Value, DateTimeKind.Utc).ToLocalTime();
        }

        public static DateTime FromUnixTimestamp(long seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }

        public static DateTime GetEndOfDay(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, date.Kind);
        }

        public static DateTime GetEndOfLastMonth(DateTime date)
        {
            return GetEndOfMonth(GetStartOfMonth(date).AddDays(-1));
        }

        public static DateTime GetEndOfMonth(DateTime date)
        {
            return GetEndOfDay(GetStartOfMonth(date).AddMonths(1).AddDays(-1));
        }

        public static DateTime GetStartOfDay(DateTime date)
        {
            return date.Date;
        }

        public static DateTime GetStartOfLastMonth(DateTime date)
        {
            return GetStartOfMonth(date).AddMonths(-1);
        }

        public static DateTime GetStartOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }

        /// <summary>
        /// Rounds down to a whole multiple of the interval, e.g. 10:47 with 15 minutes gives 10:45.
        /// </summary>
        public static DateTime RoundDown(this DateTime date, TimeSpan interval)
        {
            return new DateTime(date.Ticks - date.Ticks % interval.Ticks, date.Kind);
        }
    }
}

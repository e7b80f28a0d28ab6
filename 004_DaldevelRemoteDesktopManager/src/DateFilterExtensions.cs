using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The period a date filter stands for, in local time. A filter with no bound on a side
    /// (none, custom, manual, ...) gives null for that side.
    /// </summary>
    public static class DateFilterExtensions
    {
        /// <summary>
        /// The end of the period (excluded); null when the period runs up to now.
        /// </summary>
        public static DateTime? GetEndDate(this DateFilter filter)
        {
            DateTime today = DateTime.Today;

            switch (filter)
            {
                case DateFilter.Yesterday:
                    return today;
                case DateFilter.LastMonth:
                    return new DateTime(today.Year, today.Month, 1);
                default:
                    return null;
            }
        }

        public static DateTime? GetStartDate(this DateFilter filter)
        {
            DateTime today = DateTime.Today;

            switch (filter)
            {
                case DateFilter.Today:
                    return today;
                case DateFilter.Yesterday:
                    return today.AddDays(-1);
                case DateFilter.Last24H:
                    return DateTime.Now.AddHours(-24);
                case DateFilter.LastWeek:
                case DateFilter.LastSevenDays:
                    return today.AddDays(-7);
                case DateFilter.LastThirtyDays:
                    return today.AddDays(-30);
                case DateFilter.LastThirtyOneDays:
                    return today.AddDays(-31);
                case DateFilter.LastSixtyDays:
                    return today.AddDays(-60);
                case DateFilter.LastNinetyDays:
                    return today.AddDays(-90);
                case DateFilter.ThisMonth:
                    return new DateTime(today.Year, today.Month, 1);
                case DateFilter.LastMonth:
                    return new DateTime(today.Year, today.Month, 1).AddMonths(-1);
                default:
                    return null;
            }
        }
    }
}

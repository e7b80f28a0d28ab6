using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Formats dates, durations and sizes for display, in the current culture.
    /// </summary>
    public static class FormatManager
    {
        private static readonly string[] sizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// A byte count with its unit, e.g. 1536 gives "1.5 KB". inBits counts bits (b, Kb, ...)
        /// and decimalUnits uses steps of 1000 instead of 1024.
        /// </summary>
        public static string FormatByteToString(this long size, bool inBits = false, bool decimalUnits = false)
        {
            double value = inBits ? size * 8.0 : size;
            double step = decimalUnits ? 1000 : 1024;
            var unit = 0;
            while (Math.Abs(value) >= step && unit < sizeUnits.Length - 1)
            {
                value /= step;
                unit++;
            }

            var unitText = inBits ? sizeUnits[unit].Replace("B", "b") : sizeUnits[unit];
            return unit == 0 ? $"{value:0} {unitText}" : $"{value:0.##} {unitText}";
        }

        public static string FormatDate(DateTime? dateTime, bool longFormat)
        {
            return dateTime.HasValue ? dateTime.Value.ToString(GetDateFormat(longFormat)) : string.Empty;
        }

        public static string FormatFileSize(long size)
        {
            return FormatByteToString(size, false, false);
        }

        public static string FormatTime(DateTime dateTime, bool withSeconds)
        {
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            return dateTime.ToString(withSeconds ? format.LongTimePattern : format.ShortTimePattern);
        }

        /// <summary>
        /// A duration as hours, minutes and seconds, with the days in front when there are any,
        /// e.g. "1.02:03:04".
        /// </summary>
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            var sign = timeSpan < TimeSpan.Zero ? "-" : string.Empty;
            timeSpan = timeSpan.Duration();
            var time = $"{timeSpan.Hours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
            return sign + (timeSpan.Days > 0 ? $"{timeSpan.Days}.{time}" : time);
        }

        /// <summary>
        /// A duration given in seconds.
        /// </summary>
        public static string FormatTimeSpan(int seconds)
        {
            return FormatTimeSpan(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Time elapsed since the date, in whole years, months or days, e.g. "2 years".
        /// </summary>
        public static string GetAge(DateTime since, bool withTime)
        {
            return GetPeriodText(since, DateTime.Now, withTime);
        }

        public static string GetDateFormat(bool longFormat = false)
        {
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            return longFormat ? format.LongDatePattern : format.ShortDatePattern;
        }

        public static string GetDateTimeFormat(bool longFormat = false, bool withSeconds = false)
        {
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            return GetDateFormat(longFormat) + " " + (withSeconds ? format.LongTimePattern : format.ShortTimePattern);
        }

        /// <summary>
        /// The time between the two dates; an open end counts up to now, a missing start gives an
        /// empty string.
        /// </summary>
        public static string GetDurationText(DateTime? start, DateTime? end)
        {
            if (!start.HasValue)
            {
                return string.Empty;
            }

            return FormatTimeSpan((end ?? DateTime.Now) - start.Value);
        }

        /// <summary>
        /// Time left until the date, in whole years, months or days; a past date gives "0 days".
        /// </summary>
        public static string GetRemaining(DateTime until, bool withTime)
        {
            return until <= DateTime.Now ? "0 " + UnitText(TimeUnit.Day, 0) : GetPeriodText(DateTime.Now, until, withTime);
        }

        /// <summary>
        /// How long ago the date was, in the largest whole unit, e.g. "3 hours ago".
        /// </summary>
        public static string ToAgoString(DateTime date)
        {
            var elapsed = DateTime.Now - date;
            if (elapsed.TotalMinutes < 1)
            {
                return "just now";
            }

            if (elapsed.TotalHours < 1)
            {
                return Count((int)elapsed.TotalMinutes, TimeUnit.Minute) + " ago";
            }

            if (elapsed.TotalDays < 1)
            {
                return Count((int)elapsed.TotalHours, TimeUnit.Hour) + " ago";
            }

            return GetPeriodText(date, DateTime.Now, false) + " ago";
        }

        private static string Count(int value, TimeUnit unit)
        {
            return value.ToString(CultureInfo.CurrentCulture) + " " + UnitText(unit, value);
        }

        private static string GetPeriodText(DateTime from, DateTime to, bool withTime)
        {
            var months = (to.Year - from.Year) * 12 + to.Month - from.Month - (to.Day < from.Day ? 1 : 0);
            if (months >= 12)
            {
                return Count(months / 12, TimeUnit.Year);
            }

            if (months >= 1)
            {
                return Count(months, TimeUnit.Month);
            }

            var span = to - from;
            if (withTime && span.TotalDays < 1)
            {
                return Count((int)span.TotalHours, TimeUnit.Hour);
            }

            return Count((int)span.TotalDays, TimeUnit.Day);
        }

        private static string UnitText(TimeUnit unit, int value)
        {
            var text = unit.ToString().ToLowerInvariant();
            return value == 1 ? text : text + "s";
        }

        private enum TimeUnit
        {
            Minute,
            Hour,
            Day,
            Month,
            Year
        }
    }
}

using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Sizes, dates and durations as text, in the client's formats (BusinessManager.FormatService).
    /// </summary>
    public abstract class BusinessFormatServiceBase
    {
        public abstract string FormatByteToString(int size);

        public abstract string FormatDate(DateTime? dateTime);

        public abstract string FormatTimeSpan(int? timeSpan);

        public abstract string GetDurationText(DateTime? start, DateTime? end);
    }
}

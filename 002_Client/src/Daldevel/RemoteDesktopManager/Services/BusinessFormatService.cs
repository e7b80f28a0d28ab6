/*
 * Overrides BusinessFormatServiceBase so that each formatting call goes to FormatManager. It
 * passes fixed false flags where FormatManager takes them.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    class BusinessFormatService : BusinessFormatServiceBase
    {
        public override String FormatByteToString(Int32 size)
        {
            return FormatManager.FormatByteToString(size, false, false);
        }

        public override String FormatDate(DateTime? dateTime)
        {
            return FormatManager.FormatDate(dateTime, false);
        }

        public override String FormatTimeSpan(Int32? timeSpan)
        {
            // A missing time span becomes an empty string, so FormatManager.FormatTimeSpan is only
            // ever called with a value.
            if (!timeSpan.HasValue)
                return String.Empty;

            return FormatManager.FormatTimeSpan(timeSpan.Value);
        }

        public override String GetDurationText(DateTime? start, DateTime? end)
        {
            return FormatManager.GetDurationText(start, end);
        }
    }
}

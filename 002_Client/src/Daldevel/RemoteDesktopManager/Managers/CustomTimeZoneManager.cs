using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The time zones a data source's time-based usage can be set in: those of the system, from
    /// the westmost to the eastmost.
    /// </summary>
    public static class CustomTimeZoneManager
    {
        public static IEnumerable<TimeZoneInfo> GetCustomTimeZones()
        {
            return TimeZoneInfo.GetSystemTimeZones().OrderBy(timeZone => timeZone.BaseUtcOffset).ThenBy(timeZone => timeZone.DisplayName);
        }
    }
}

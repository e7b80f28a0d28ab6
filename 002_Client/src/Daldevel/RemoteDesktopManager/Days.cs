using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Days of the week as flags, stored as their int value (SelectedDayOfWeek).
    /// </summary>
    [Flags]
    public enum Days
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}

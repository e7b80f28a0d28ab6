using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Flags]
    public enum TaskWeeksOfMonth
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The period a log list shows.
    /// </summary>
    public enum DateFilter
    {
        None,
        Automatic,
        Custom,
        Infinite,
        Last24H,
        LastMonth,
        LastNinetyDays,
        LastSevenDays,
        LastSixtyDays,
        LastThirtyDays,
        LastThirtyOneDays,
        LastWeek,
        Manual,
        ThisMonth,
        Today,
        Yesterday
    }
}

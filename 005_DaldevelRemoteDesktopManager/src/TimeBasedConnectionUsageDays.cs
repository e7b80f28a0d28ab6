namespace Daldevel.RemoteDesktopManager
{
    public enum TimeBasedConnectionUsageDays
    {
        Default,
        Always,
        CustomDaySelection,
        Never,
        Inherited,
        Custom,
        Inherit,
        NoRestriction,
        Weekdays,
        Weekend,
        SelectedDays
    }
}

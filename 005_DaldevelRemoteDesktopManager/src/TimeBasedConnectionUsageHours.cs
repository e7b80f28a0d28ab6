namespace Daldevel.RemoteDesktopManager
{
    public enum TimeBasedConnectionUsageHours
    {
        Default,
        Always,
        CustomTimeSelection,
        Never,
        Inherited,
        Custom,
        Inherit,
        AlwaysUseConnection,
        SpecificTimeUsage
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The date range selection type values: After, Before, Between.
    /// </summary>
    public enum DateRangeSelectionType
    {
        After,
        Before,
        Between
    }
}

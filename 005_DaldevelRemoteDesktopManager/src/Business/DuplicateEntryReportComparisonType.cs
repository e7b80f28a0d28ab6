namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The duplicate entry report comparison type values: Host.
    /// </summary>
    public enum DuplicateEntryReportComparisonType
    {
        Host
    }
}

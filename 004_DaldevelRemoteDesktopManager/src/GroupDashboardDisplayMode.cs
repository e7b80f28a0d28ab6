namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the folder dashboard shows.
    /// </summary>
    public enum GroupDashboardDisplayMode
    {
        Enabled
    }
}

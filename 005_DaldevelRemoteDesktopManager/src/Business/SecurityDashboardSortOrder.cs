namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SecurityDashboardSortOrder
    {
        Score
    }
}

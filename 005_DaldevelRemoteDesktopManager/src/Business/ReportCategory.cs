namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ReportCategory
    {
        Data,
        Security,
        ConnectionHealtStatus,
        Export,
        General,
        VPN
    }
}

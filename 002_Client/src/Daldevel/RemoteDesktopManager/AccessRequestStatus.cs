namespace Daldevel.RemoteDesktopManager
{
    public enum AccessRequestStatus
    {
        Pending,
        Approved,
        Denied,
        Undefined,
        Expired,
        Cancelled
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum NotificationInfoType
    {
        Expired
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum NotificationInfoLevel
    {
        Error,
        Warning,
        Information
    }
}

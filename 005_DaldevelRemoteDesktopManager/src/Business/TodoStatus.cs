namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TodoStatus
    {
        Deleted
    }
}

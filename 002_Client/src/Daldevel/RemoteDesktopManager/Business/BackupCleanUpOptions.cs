namespace Daldevel.RemoteDesktopManager.Business
{
    public enum BackupCleanUpOptions
    {
        Reset,
        Delete
    }
}

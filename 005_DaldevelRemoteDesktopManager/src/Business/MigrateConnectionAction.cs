namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MigrateConnectionAction
    {
        None
    }
}

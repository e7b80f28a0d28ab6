namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OpenedConnectionSource
    {
        Local,
        CurrentVault
    }
}

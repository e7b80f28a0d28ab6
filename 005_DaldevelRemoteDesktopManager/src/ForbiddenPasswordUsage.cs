namespace Daldevel.RemoteDesktopManager
{
    public enum ForbiddenPasswordUsage
    {
        None
    }
}

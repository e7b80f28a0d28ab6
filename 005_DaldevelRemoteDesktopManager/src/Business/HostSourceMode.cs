namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HostSourceMode
    {
        Direct,
        CurrentSession,
        Session,
        Inherited,
        Empty = Direct
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HostSourceMode
    {
        Direct,
        Empty,
        CurrentSession,
        Session,
        Inherited
    }
}

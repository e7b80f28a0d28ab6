namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HostSourceMode
    {
        Direct,
        CurrentSession = 2,
        Session,
        Inherited,
        // The entry editor's name for the entry that holds its own host.
        Empty = Direct
    }
}

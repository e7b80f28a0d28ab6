namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FavoriteView
    {
        None,
        All,
        ListExtended,
        Organizational,
        LocalExclusive,
        Local
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The favorite status values: None.
    /// </summary>
    public enum FavoriteStatus
    {
        None
    }
}

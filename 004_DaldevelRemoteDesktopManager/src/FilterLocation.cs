namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the filter box shows.
    /// </summary>
    public enum FilterLocation
    {
        Default
    }
}

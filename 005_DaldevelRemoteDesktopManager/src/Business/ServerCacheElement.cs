namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A cache of the data source server that can be reset; All: the whole cache.
    /// </summary>
    public enum ServerCacheElement
    {
        All
    }
}

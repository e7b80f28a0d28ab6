namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A cache of the data source server that can be reset.
    /// </summary>
    public enum ServerCacheElement
    {
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the cache does with an entry received from the data source; Delete is the offline
    /// engine's name for Remove,
    /// Noop the merge's name for None (an entry the cache leaves as it is).
    /// </summary>
    public enum IntelligentCacheAction
    {
        None,
        AlwaysAskToCache,
        Remove,
        SharedCredentialsTemplate,
        Cache,
        ResetSession,
        Create,
        DeleteLocalOnly,
        ReplaceVisibleConnection,

        Delete = Remove,
        Noop = None
    }
}

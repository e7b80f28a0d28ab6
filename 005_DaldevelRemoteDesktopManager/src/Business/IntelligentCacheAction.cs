namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the cache does with an entry received from the data source; Delete is the offline
    /// engine's name for Remove.
    /// </summary>
    public enum IntelligentCacheAction
    {
        None,
        AlwaysAskToCache,
        Noop,
        Remove,
        SharedCredentialsTemplate,
        Cache,
        ResetSession,
        Create,
        DeleteLocalOnly,
        ReplaceVisibleConnection,

        Delete = Remove
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Default; Cache (entries kept and refreshed when the data source's cache id changes);
    /// Disabled (read on every request); IntelligentCache (refreshed on the intelligent cache id).
    /// </summary>
    public enum SessionCachingType
    {
        Default,
        Cache,
        Disabled,
        IntelligentCache,
        // Other names for the same meanings, as the data sources and their pages use them.
        Automatically = Default,
        ThreadOnly = Default,
        Enabled = Cache,
        True = Cache,
        AllSessions = Cache,
        AllServerSessions = Cache,
        Both = Cache,
        InSqlServer = Cache,
        CacheAndHistory = Cache,
        False = Disabled,
        CurrentSessionOnly = Disabled,
        Nothing = Disabled,
        EveryRequest = Disabled,
        Intelligent = IntelligentCache,
        IntelligentCaching = IntelligentCache
    }
}

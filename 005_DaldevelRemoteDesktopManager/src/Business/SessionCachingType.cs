namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionCachingType
    {
        Default,
        Automatically,
        Enabled,
        Disabled,
        False,
        True,
        AllSessions,
        CurrentSessionOnly,
        AllServerSessions,
        Nothing,
        ThreadOnly,
        Both,
        InSqlServer,
        Intelligent,
        Cache,
        CacheAndHistory,
        IntelligentCaching,
        IntelligentCache,
        EveryRequest
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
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
        Delete
    }
}

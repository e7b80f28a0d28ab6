namespace Daldevel.RemoteDesktopManager
{
    public enum SearchItemSubConnectionMode
    {
        IncludeAll,
        DoNotSearchSubConnections
    }
}

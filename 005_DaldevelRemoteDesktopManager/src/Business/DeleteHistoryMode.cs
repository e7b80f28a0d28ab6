namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The delete history mode values: Orphan, Filter, Duplicate.
    /// </summary>
    public enum DeleteHistoryMode
    {
        Orphan,
        Filter,
        Duplicate
    }
}

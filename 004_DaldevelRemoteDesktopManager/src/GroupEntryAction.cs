namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What double-clicking a folder does.
    /// </summary>
    public enum GroupEntryAction
    {
        Default,
        HostMatching,
        Nothing,
        Open,
        Synchronize
    }
}

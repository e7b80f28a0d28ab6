namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What double-clicking a data entry does.
    /// </summary>
    public enum DataEntryAction
    {
        Connect,
        ConnectAndDisconnect,
        Edit,
        EmbedLink,
        Exit,
        Launch,
        Open,
        View
    }
}

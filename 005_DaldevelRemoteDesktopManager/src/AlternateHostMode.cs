namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry with alternate hosts picks the host it opens: none, the host as set (manual),
    /// the first one answering (web check or port scan), or the user's choice. The second names are
    /// the same modes as the connection code reads them.
    /// </summary>
    public enum AlternateHostMode
    {
        None,
        ManualMode,
        FromPing,
        PromptForSelection,
        FromPortScan,
        Persistent = ManualMode,
        UserSelection = PromptForSelection,
        FirstAvailableOfList = FromPortScan,
        FirstAvailableOfListUsingWebMethod = FromPing
    }
}

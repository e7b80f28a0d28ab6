namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a terminal session writes its log: nowhere, a file, or the session logs.
    /// </summary>
    public enum TerminalLogMode
    {
        None,
        File,
        SessionLogs
    }
}

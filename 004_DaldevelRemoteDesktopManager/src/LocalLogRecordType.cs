namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where local logs are recorded.
    /// </summary>
    public enum LocalLogRecordType
    {
        Both,
        Database,
        File,
        Info,
        LogsFile,
        LogsWindows,
        Nothing
    }
}

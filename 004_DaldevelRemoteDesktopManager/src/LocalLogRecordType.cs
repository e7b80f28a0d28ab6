namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where local logs are recorded: the database (the application logs view), the log file, both
    /// or nowhere.
    /// </summary>
    public enum LocalLogRecordType
    {
        Database,
        File,
        Both,
        Nothing,
        // Other names for the same meanings, as the options and the log viewer use them.
        Info = Database,
        LogsWindows = Database,
        LogsFile = File
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingDirectoryMode
    {
        CustomPath,
        RecordingDataPath,
        UseTopLevelConnection,
        Inherit,
        UseDefault
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingStorageType
    {
        Default,
        ExcludedFilePath,
        Database
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingTarget
    {
        Automatic,
        Outside,
        UseTopLevelConnection,
        RemoteDesktopManager,
        RecordingServer,
        Inherit,
        None
    }
}

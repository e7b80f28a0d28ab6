namespace Daldevel.RemoteDesktopManager
{
    public enum SessionRecordingType
    {
        Trp,
        WebM
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingType
    {
        Trp,
        WebM
    }
}

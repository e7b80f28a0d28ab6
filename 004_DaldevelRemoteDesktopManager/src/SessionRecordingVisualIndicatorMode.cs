namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a recording session is marked.
    /// </summary>
    public enum SessionRecordingVisualIndicatorMode
    {
        None
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The video frame size.
    /// </summary>
    public enum VideoRecorderFrameSize
    {
        ScreenSize
    }
}

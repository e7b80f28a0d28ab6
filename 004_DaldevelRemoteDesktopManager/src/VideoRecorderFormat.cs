namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The video file format.
    /// </summary>
    public enum VideoRecorderFormat
    {
        AVI
    }
}

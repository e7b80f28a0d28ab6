namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the video recorder records.
    /// </summary>
    public enum VideoRecorderSource
    {
        Both
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the application runs from.
    /// </summary>
    public enum ApplicationSource
    {
        GUI
    }
}

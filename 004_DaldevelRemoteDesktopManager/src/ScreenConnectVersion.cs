namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The ScreenConnect version.
    /// </summary>
    public enum ScreenConnectVersion
    {
        Version4
    }
}

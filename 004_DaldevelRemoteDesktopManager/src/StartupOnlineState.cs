namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the program starts online.
    /// </summary>
    public enum StartupOnlineState
    {
        Default
    }
}

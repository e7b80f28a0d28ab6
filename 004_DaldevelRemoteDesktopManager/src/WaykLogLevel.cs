namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The Wayk log level.
    /// </summary>
    public enum WaykLogLevel
    {
        Info
    }
}

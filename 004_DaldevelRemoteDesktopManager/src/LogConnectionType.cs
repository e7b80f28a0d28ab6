namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the application log is sent.
    /// </summary>
    public enum LogConnectionType
    {
        File,
        Network
    }
}

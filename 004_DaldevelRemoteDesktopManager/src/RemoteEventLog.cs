namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The remote event log.
    /// </summary>
    public enum RemoteEventLog
    {
        Application
    }
}

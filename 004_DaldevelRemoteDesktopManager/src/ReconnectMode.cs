namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// When a session reconnects.
    /// </summary>
    public enum ReconnectMode
    {
        Never
    }
}

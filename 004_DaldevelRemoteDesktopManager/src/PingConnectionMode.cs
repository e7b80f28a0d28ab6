namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the entry is pinged before opening.
    /// </summary>
    public enum PingConnectionMode
    {
        None,
        No,
        Yes
    }
}

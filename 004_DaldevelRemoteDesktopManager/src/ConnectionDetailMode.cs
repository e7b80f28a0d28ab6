namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How entry details show.
    /// </summary>
    public enum ConnectionDetailMode
    {
        Default
    }
}

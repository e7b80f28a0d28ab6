namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The terminal colour scheme.
    /// </summary>
    public enum TelnetColorScheme
    {
        Default
    }
}

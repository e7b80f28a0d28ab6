namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a PuTTY session wraps long lines.
    /// </summary>
    public enum TelnetAutoWrapMode
    {
        Line,
        Off,
        On = Line
    }
}

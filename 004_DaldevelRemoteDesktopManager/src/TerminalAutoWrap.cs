namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a terminal session wraps long lines.
    /// </summary>
    public enum TerminalAutoWrap
    {
        Default,
        Auto,
        Off,
        On
    }
}

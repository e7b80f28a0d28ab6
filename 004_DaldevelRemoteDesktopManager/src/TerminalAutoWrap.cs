namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a terminal session wraps long lines.
    /// </summary>
    public enum TerminalAutoWrap
    {
        Auto,
        Off,
        On,
        Default = Auto
    }
}

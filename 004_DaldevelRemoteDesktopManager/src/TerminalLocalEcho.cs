namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a terminal session echoes typed text itself.
    /// </summary>
    public enum TerminalLocalEcho
    {
        Default,
        Auto,
        AutoAlias,
        Force,
        Off,
        On,
        Remove
    }
}

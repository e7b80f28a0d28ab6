namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a terminal session echoes typed text itself.
    /// </summary>
    public enum TerminalLocalEcho
    {
        Auto,
        AutoAlias,
        Force,
        Remove,
        Default = Auto,
        On = Force,
        Off = Remove
    }
}

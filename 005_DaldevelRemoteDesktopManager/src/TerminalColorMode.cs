namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which colours a terminal uses: the default ones or the entry's own.
    /// </summary>
    public enum TerminalColorMode
    {
        Default,
        Custom
    }
}

namespace Daldevel.RemoteDesktopManager
{
    public enum TerminalKeypadMode
    {
        Auto,
        Enable,
        Disable,
        Alphabetic
    }
}

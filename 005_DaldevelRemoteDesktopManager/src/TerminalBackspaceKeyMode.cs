namespace Daldevel.RemoteDesktopManager
{
    public enum TerminalBackspaceKeyMode
    {
        Default,
        Control,
        Delete,
        ControlH,
        Backspace,
        Auto,
        AutoDetect
    }
}

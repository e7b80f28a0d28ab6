namespace Daldevel.RemoteDesktopManager
{
    public enum TerminalBackspaceKeyMode
    {
        Auto,
        ControlH,
        Backspace,
        Default = Auto,
        AutoDetect = Auto,
        Control = ControlH,
        Delete = Backspace
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalCursorBlink
    {
        Default
    }
}

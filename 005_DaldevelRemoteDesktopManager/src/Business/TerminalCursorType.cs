namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalCursorType
    {
        Window
    }
}

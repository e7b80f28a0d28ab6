namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalDisconnectAction
    {
        NoAction
    }
}

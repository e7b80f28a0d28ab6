namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalBellMode
    {
        Popup
    }
}

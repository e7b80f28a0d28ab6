namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalMouseClickMode
    {
        Default
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VNCKeySymbol
    {
        None,
        Alt,
        Ctrl,
        Shift,
        Windows
    }
}

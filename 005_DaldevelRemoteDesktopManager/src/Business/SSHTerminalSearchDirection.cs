namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHTerminalSearchDirection
    {
        Forward,
        Backward
    }
}

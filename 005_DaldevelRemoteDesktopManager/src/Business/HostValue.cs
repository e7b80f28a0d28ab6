namespace Daldevel.RemoteDesktopManager
{
    public enum HostValue
    {
        Address,
        Host,
        IP,
        Public
    }
}

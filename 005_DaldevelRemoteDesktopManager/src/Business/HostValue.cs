namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HostValue
    {
        Address,
        Host,
        IP,
        Public
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionStatusBehavior
    {
        Default,
        Lock,
        PostExpiration
    }
}

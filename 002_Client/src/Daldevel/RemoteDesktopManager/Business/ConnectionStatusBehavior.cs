namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionStatusBehavior
    {
        Lock,
        PostExpiration
    }
}

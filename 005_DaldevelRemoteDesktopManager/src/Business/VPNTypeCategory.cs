namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VPNTypeCategory
    {
        Open,
        Tunnel
    }
}

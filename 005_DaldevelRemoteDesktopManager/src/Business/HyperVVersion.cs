namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HyperVVersion
    {
        Unknown
    }
}

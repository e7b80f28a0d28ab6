namespace Daldevel.RemoteDesktopManager.Business
{
    public enum GeoIPMode
    {
        Default
    }
}

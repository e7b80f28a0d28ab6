namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LogoMode
    {
        Default
    }
}

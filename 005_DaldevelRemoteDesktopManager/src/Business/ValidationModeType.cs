namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ValidationModeType
    {
        Disabled
    }
}

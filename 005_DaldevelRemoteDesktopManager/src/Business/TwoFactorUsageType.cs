namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TwoFactorUsageType
    {
        None,
        Optional,
        Required
    }
}

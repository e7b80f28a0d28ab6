namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LicenseWarningType
    {
        Expired,
        ExpiredSoon,
        DaldevelLicenseExpired,
        DaldevelLicenseExpiredSoon
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PopupLicenseExpirationType
    {
        Never,
        OnlyAdministrator
    }
}

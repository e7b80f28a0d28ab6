namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LicenseEditMethod
    {
        Manual,
        New,
        Serial,
        Assign,
        Users
    }
}

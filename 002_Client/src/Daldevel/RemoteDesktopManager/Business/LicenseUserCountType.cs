namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a licence counts its users; no value is referenced yet.
    /// </summary>
    public enum LicenseUserCountType
    {
        Default = 0
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The licence type of a user.
    /// </summary>
    public enum UserLicenseType
    {
        MacEnterprise,
        MacFree
    }
}

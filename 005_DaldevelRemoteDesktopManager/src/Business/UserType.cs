namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of a user record; stored as a number, roles being 1.
    /// </summary>
    public enum UserType
    {
        Basic = 0,
        Role = 1,
        Administrator = 2,
        Vault = 3
    }
}

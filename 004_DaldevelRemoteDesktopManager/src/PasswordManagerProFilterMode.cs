namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a Password Manager Pro search looks at.
    /// </summary>
    public enum PasswordManagerProFilterMode
    {
        Account,
        AccountAndResource,
        AllPassword,
        Resource,
        ResourceAndChild
    }
}

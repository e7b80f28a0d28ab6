namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a server writes a domain user name: DOMAIN\\user, or user@domain.
    /// </summary>
    public enum DomainUsernameFormatType
    {
        DomainBackslashUserName,
        UserPrincipalName
    }
}

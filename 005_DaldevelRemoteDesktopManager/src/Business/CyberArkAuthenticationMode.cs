namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The cyber ark authentication mode values: CyberArk, LDAP, Obscure, Radius, ....
    /// </summary>
    public enum CyberArkAuthenticationMode
    {
        CyberArk,
        LDAP,
        Obscure,
        Radius,
        Windows
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Intel AMT web security.
    /// </summary>
    public enum IntelAMTWebSecurityType
    {
        None,
        TLS
    }
}

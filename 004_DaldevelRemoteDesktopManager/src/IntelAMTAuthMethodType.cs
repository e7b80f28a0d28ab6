namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Intel AMT authentication method.
    /// </summary>
    public enum IntelAMTAuthMethodType
    {
        Digest
    }
}

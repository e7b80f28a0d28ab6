namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Intel AMT KVM redirection.
    /// </summary>
    public enum IntelAMTKVMRedirectionType
    {
        Basic
    }
}

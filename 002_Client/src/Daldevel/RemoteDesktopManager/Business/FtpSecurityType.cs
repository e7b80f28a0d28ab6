namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FtpSecurityType
    {
        None,
        Explicit,
        Implicit,
        Default
    }
}

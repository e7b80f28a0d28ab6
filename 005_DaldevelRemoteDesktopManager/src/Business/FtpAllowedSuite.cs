namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which TLS cipher suites an FTP session accepts: all of them, or the secure ones only.
    /// </summary>
    public enum FtpAllowedSuite
    {
        All,
        Secure
    }
}

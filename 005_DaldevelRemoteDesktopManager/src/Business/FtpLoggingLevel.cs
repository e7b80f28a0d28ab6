namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How much an FTP session writes to its log.
    /// </summary>
    public enum FtpLoggingLevel
    {
        None,
        Error,
        Info,
        Verbose
    }
}

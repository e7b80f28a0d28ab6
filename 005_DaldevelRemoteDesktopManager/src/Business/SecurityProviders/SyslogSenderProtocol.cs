namespace Daldevel.RemoteDesktopManager.Business.SecurityProviders
{
    /// <summary>
    /// How a password server instance sends its logs to syslog.
    /// </summary>
    public enum SyslogSenderProtocol
    {
        Default = 0
    }
}

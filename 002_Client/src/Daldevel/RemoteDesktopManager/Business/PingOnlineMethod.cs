namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PingOnlineMethod
    {
        Tcp,
        Ping,
        None,
        WaykNow,
        FromLastLoginStatus,
        Icmp = Ping,
        Default = Ping,
        Disabled = None,
        DoNotCheck = None
    }
}

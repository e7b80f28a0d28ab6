namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PingOnlineMethod
    {
        Tcp,
        Ping,
        None,
        WaykNow,
        FromLastLoginStatus,
        Default,
        Icmp = Ping,
        Disabled = None,
        DoNotCheck = None
    }
}

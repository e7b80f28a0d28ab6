namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PingOnlineMethod
    {
        Tcp,
        Ping,
        Icmp,
        None,
        WaykNow,
        Default,
        Disabled,
        FromLastLoginStatus,
        DoNotCheck
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FtpProxyType
    {
        Http,
        Socks5,
        Socks4,
        HTTP,
        SOCKS4,
        SOCKS4A,
        Wingate,
        Http10,
        Http11,
        Transparent,
        Socks5WithResolving
    }
}

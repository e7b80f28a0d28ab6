namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FtpProxyType
    {
        Http,
        Socks5,
        Socks4,
        SOCKS4A,
        Wingate,
        Http10,
        Http11,
        Transparent,
        Socks5WithResolving,
        HTTP = Http,
        SOCKS4 = Socks4
    }
}

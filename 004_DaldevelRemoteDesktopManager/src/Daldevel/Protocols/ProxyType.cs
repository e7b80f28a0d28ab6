namespace Daldevel.Protocols
{
    /// <summary>
    /// The kind of proxy.
    /// </summary>
    public enum ProxyType
    {
        None,
        Command,
        Http,
        HttpTunnel10,
        HttpTunnel11,
        Socks,
        Socks4,
        Socks4A,
        Socks5,
        Socks5UserPass,
        Socks5WithResolving,
        Ssh,
        Transparent,
        TunnelingHttp,
        Wingate
    }
}

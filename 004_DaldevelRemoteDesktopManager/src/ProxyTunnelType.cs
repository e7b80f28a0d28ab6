namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of proxy tunnel.
    /// </summary>
    public enum ProxyTunnelType
    {
        Custom,
        Http,
        HttpConnectTunnel,
        Socks4,
        Socks5,
        Socks5UserPass,

        // Other names for the same values.
        HTTP = Http
    }
}

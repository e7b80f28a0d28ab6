namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The proxy of a PuTTY session.
    /// </summary>
    public enum TelnetProxyType
    {
        Http,
        Shell,
        Socks4,
        Socks5,
        SshPortForwardingProxy,
        Telnet
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The telnet terminal proxy type values: Command, Default, Disabled, HTTP, ....
    /// </summary>
    public enum TelnetTerminalProxyType
    {
        Command,
        Default,
        Disabled,
        Http,
        None,
        Socks4,
        Socks5,
        SshPortForwardingProxy,
        Telnet,
        UseGlobal,
        HTTP = Http
    }
}

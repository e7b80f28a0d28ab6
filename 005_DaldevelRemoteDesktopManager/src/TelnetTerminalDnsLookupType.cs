namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The telnet terminal dns lookup type values: Local, NoDnsLookup, ProxyHandleDns.
    /// </summary>
    public enum TelnetTerminalDnsLookupType
    {
        Local,
        NoDnsLookup,
        ProxyHandleDns
    }
}

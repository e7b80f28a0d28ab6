namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The port forward mode values: Outgoing, Incoming, Dynamic, Local, ....
    /// </summary>
    public enum PortForwardMode
    {
        Outgoing,
        Incoming,
        Dynamic,
        Local,
        Remote,
        SOCKS5
    }
}

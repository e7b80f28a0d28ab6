namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The IP version used to reach a host.
    /// </summary>
    public enum InternetProtocol
    {
        Default,
        Any,
        Disabled,
        IPv4,
        IPv6,
        V4,
        V6
    }
}

namespace Daldevel.Protocols
{
    /// <summary>
    /// The address family used to reach a host.
    /// </summary>
    public enum NetworkFamilyHint
    {
        Ipv4Only,
        Ipv6Only,
        NoPreference,
        Unspecified,
        V4Only,
        V6Only,
        WTS_PROTOCOL_HINT_ANY,
        WTS_PROTOCOL_HINT_INET,
        WTS_PROTOCOL_HINT_INET6
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The network speed an RDP session expects.
    /// </summary>
    public enum RDPNetworkConnectionType
    {
        Autodetect,
        BroadbandHigh,
        BroadbandLow,
        LAN,
        Modem,
        NoTransport,
        Satellite,
        WAN,
        WAN5Mpbs
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The network speed an RDP session expects, numbered as the .rdp file's "connection type"
    /// (NoTransport, 0, is not written).
    /// </summary>
    public enum RDPNetworkConnectionType
    {
        NoTransport = 0,
        Modem = 1,
        BroadbandLow = 2,
        Satellite = 3,
        BroadbandHigh = 4,
        WAN5Mpbs = 5,
        LAN = 6,
        Autodetect = 7,
        WAN = WAN5Mpbs
    }
}

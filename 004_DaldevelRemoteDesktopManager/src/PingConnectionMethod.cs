namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a host is checked for being online.
    /// </summary>
    public enum PingConnectionMethod
    {
        Default,
        Ping,
        PingThenScanCommonPort,
        ScanCommonPort,
        Web,

        // Other names for the same values: a connection to the port.
        Port = ScanCommonPort,
        TcpConnect = ScanCommonPort
    }
}

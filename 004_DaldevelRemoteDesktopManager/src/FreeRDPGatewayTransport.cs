namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The FreeRDP gateway transport.
    /// </summary>
    public enum FreeRDPGatewayTransport
    {
        AutoDetect,
        NotDefined
    }
}

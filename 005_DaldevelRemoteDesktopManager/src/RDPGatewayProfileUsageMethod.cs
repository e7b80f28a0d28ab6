namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the RDP gateway settings come from the defaults or from the connection.
    /// </summary>
    public enum RDPGatewayProfileUsageMethod
    {
        Default,
        Specific,
        Explicit,
        Automatic,
        UseCustomGateway,
        UseExplicitProfile
    }
}

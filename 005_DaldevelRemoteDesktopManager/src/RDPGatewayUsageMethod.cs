namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// When an RDP session goes through its gateway.
    /// </summary>
    public enum RDPGatewayUsageMethod
    {
        Default,
        Detect,
        Never,
        Always,
        Auto,
        Disabled,
        Enabled,
        NoneDetect,
        Specific,
        UseDefault,
        UseGateway,
        UseProfileOrUseLocalBypass,
        UseTheseGatewaySettings
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// When an RDP session goes through its gateway, numbered as the .rdp file's
    /// "gatewayusagemethod".
    /// </summary>
    public enum RDPGatewayUsageMethod
    {
        Disabled = 0,
        Enabled = 1,
        Default = 2,
        Detect = 3,
        NoneDetect = 4,
        UseTheseGatewaySettings,
        Specific = Enabled,
        UseProfileOrUseLocalBypass = Default,
        Never = Disabled,
        Always = Enabled,
        UseGateway = Enabled,
        Auto = Detect,
        UseDefault = Detect
    }
}

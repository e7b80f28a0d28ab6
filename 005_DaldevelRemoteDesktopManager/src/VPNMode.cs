namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a VPN is opened before an entry; Disabled, the default, opens none.
    /// </summary>
    public enum VPNMode
    {
        Disabled,
        AlwaysOn,
        ApplyFromSource,
        Custom,
        Default,
        External,
        Extract,
        FirstConnectionIsOpening,
        FortiGateSSL,
        Inactive,
        Inherit,
        Inherited,
        InUse,
        Normal,
        NotIfLocal,
        On,
        OpenCheckPointVPNBeforeStart,
        OpenCiscoAnyconnectSecureMobilityClientVPNBeforeStart,
        OpenSSL,
        OpenVPN,
        OpenVPNBeforeStart,
        Parent,
        ProgramNotEnabledAndNotOpenedIfNoOpenedConnectionOfTheVPNGroup,
        ProgramNotEnabledAndNotOpenedIfPingSuccess,
        RasphoneManual,
        VPNNotDetected,
        WireGuard,
        None = Disabled,
        NotSet = Disabled
    }
}

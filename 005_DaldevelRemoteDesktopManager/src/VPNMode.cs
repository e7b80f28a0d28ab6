namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The vpnmode values: AlwaysOn, ApplyFromSource, Custom, Default, ....
    /// </summary>
    public enum VPNMode
    {
        AlwaysOn,
        ApplyFromSource,
        Custom,
        Default,
        Disabled,
        External,
        Extract,
        FirstConnectionIsOpening,
        FortiGateSSL,
        Inactive,
        Inherit,
        Inherited,
        InUse,
        None,
        Normal,
        NotIfLocal,
        NotSet,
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
        WireGuard
    }
}

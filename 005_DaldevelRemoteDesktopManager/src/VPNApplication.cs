namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The vpnapplication values: AddOn, Apple, AzureBastion, CheckPointSecure, ....
    /// </summary>
    public enum VPNApplication
    {
        AddOn,
        Apple,
        AzureBastion,
        CheckPointSecure,
        Cisco,
        CiscoAnyConnectSecureMobilityClient,
        Command,
        Custom,
        DaldevelGateway,
        ExistingGateway,
        ExistingProxyTunnel,
        ExistingSession,
        ExistingSessionID,
        ExtractVPN,
        FromParent,
        Gateway,
        JumpHost,
        KeyChain,
        Microsoft,
        Microsoft_VPN,
        MicrosoftTerminalServicesAndExtractVPN,
        Minimized,
        NativeSSH,
        None,
        OpenVPN,
        OtherSession,
        ProxyTunnel,
        PuTTY,
        RDP_Gateway,
        SecureCRT,
        SecureCRTWithSFTP,
        SoftEtherVPNClient,
        SonicWall,
        SSH,
        SSHTunnel,
        Teleport,
        Undefined,
        VPNCustomApp,
        VPNLink,
        WaykBastion
    }
}

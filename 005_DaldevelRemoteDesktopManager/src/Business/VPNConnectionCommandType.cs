namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The vpnconnection command type values: VPNDisconnect, VPNConnect, VPNRoute, VPNDelay.
    /// </summary>
    public enum VPNConnectionCommandType
    {
        VPNDisconnect,
        VPNConnect,
        VPNRoute,
        VPNDelay
    }
}

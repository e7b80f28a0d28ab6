namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VNCAuthentificationType
    {
        MSLogon,
        ARD,
        ARD_OBERSERVER,
        ARD_ASK,
        Ultra,
        None,
        ARDAuthentification,
        ARDAsk,
        ARDObserve,
        UltraVNC,
        VNC,
        MsLogon
    }
}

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
        ARDAuthentification = ARD,
        ARDAsk = ARD_ASK,
        ARDObserve = ARD_OBERSERVER,
        UltraVNC = Ultra,
        VNC = None,
        MsLogon = MSLogon
    }
}

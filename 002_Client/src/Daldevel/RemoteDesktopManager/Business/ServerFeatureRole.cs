namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ServerFeatureRole
    {
        TerminalServices,
        HyperV,
        VMwareServer,
        XenServer,
        Core,
        Gateway,
        KeyServer,
        Proxy
    }
}

namespace Daldevel.RemoteDesktopManager.Kernel.Types
{
    public enum VisionAppRDEImporterProtocolType
    {
        Undefined,
        ExtApp,
        RDP,
        VNC,
        SSH,
        ICA,
        Telnet,
        HTTP
    }
}

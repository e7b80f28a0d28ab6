namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The VMware console application.
    /// </summary>
    public enum VMWareConsoleType
    {
        Fusion,
        Player,
        Player_Mac,
        VMRC,
        VMRC_For_Mac,
        VMRCv5,
        VMRCv6,
        VMWareRemoteConsoleORVMRC,
        Workstation,
        Workstation_Mac
    }
}

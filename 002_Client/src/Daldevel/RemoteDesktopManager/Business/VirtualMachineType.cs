namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The virtualisation products offered for an entry's asset information (stored by name in
    /// ConnectionMetaInformation.VirtualMachineType).
    /// </summary>
    public enum VirtualMachineType
    {
        None,
        HyperV,
        KVM,
        Parallels,
        VirtualBox,
        VirtualPC,
        VMware,
        Xen
    }
}

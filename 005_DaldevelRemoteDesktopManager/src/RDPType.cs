namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of RDP target or client: a host, an Azure or Hyper-V machine, or an outside client program.
    /// </summary>
    public enum RDPType
    {
        None,
        Host,
        Azure,
        AzureRemoteApp,
        HyperV,
        PreConection,
        RDCEmbedded,
        Remmina,
        Custom
    }
}

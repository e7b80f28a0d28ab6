namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a file transfer entry, as counted by the usage statistics.
    /// </summary>
    public enum FileTransferSubModeTypes
    {
        SubModeFTPApplication,
        SubModeFTPSCP,
        SubModeFTPToCommand,
        SubModeFTPToSFTP
    }
}

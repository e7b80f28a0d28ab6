namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a TeamViewer session opens: remote control, file transfer or a VPN.
    /// </summary>
    public enum TeamViewerConnectionType
    {
        RemoteControl,
        FileTransfer,
        VPN
    }
}

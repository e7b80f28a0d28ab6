namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The protocol of a terminal entry, as counted by the usage statistics.
    /// </summary>
    public enum ConnectSubModeProtocols
    {
        SubModeTelnetPutty,
        SubModeTelnetSSH,
        SubModeTelnetSSHTunnel,
        SubModeTelnetTelnet
    }
}

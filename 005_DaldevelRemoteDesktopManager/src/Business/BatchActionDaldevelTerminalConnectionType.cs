namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of terminal entry a PuTTY or Rebex entry is converted to: an SSH shell or Telnet.
    /// </summary>
    public enum BatchActionDaldevelTerminalConnectionType
    {
        SshShell,
        Telnet
    }
}

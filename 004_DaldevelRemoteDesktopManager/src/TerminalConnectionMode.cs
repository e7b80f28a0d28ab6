namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The protocol of a terminal entry, as held in Connection.SubMode.
    /// </summary>
    public enum TerminalConnectionMode
    {
        SSHv2 = 1
    }
}

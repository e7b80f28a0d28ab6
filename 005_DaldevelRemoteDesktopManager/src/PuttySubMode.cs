namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The sub modes of a PuTTY entry, in the order PuttyConnectionTypeDescriptor.GetSubModes lists them.
    /// </summary>
    public enum PuttySubMode
    {
        Putty,
        Telnet,
        Shell,
        Tunnel
    }
}

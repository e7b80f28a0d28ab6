namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The RDP client protocol version asked for.
    /// </summary>
    public enum RDPClientSpec
    {
        AlwaysAsked,
        Rdp5_1,
        Rdp5_2
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an RDP session is logged off.
    /// </summary>
    public enum RDPLogOffMacroType
    {
        ForceLogout,
        Logout,
        NotDefined,
        VirtualChannelOrFocus
    }
}

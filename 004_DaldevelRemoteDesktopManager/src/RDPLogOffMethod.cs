namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an RDP session is logged off.
    /// </summary>
    public enum RDPLogOffMethod
    {
        Default,
        Agent,
        AgentFallbackToMacro,
        KeyboardMacro,
        PreferMacro
    }
}

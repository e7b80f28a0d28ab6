namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an RDP session is run: Default (not set) falls back to the option, Enabled runs it in
    /// the application, Disabled runs it sandboxed in a frame of its own.
    /// </summary>
    public enum ApplicationIntegrationMode
    {
        Default,
        Enabled,
        Disabled,
        Enable = Enabled,
        Disable = Disabled,
        NotDefined = Default,
        Auto = Default,
        Sandbox = Disabled,
        None = Default,
        Framed = Disabled
    }
}

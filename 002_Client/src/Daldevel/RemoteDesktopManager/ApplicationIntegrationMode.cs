namespace Daldevel.RemoteDesktopManager
{
    public enum ApplicationIntegrationMode
    {
        Enable,
        Disable,
        NotDefined,
        Enabled,
        Disabled,
        Auto,
        Sandbox,
        None,
        Framed,
        Default
    }
}

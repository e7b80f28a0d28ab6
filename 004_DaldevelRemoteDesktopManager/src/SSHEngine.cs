namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The SSH engine.
    /// </summary>
    public enum SSHEngine
    {
        ChilknoxCLI
    }
}

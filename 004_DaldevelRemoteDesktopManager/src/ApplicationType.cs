namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The application, edition or agent running.
    /// </summary>
    public enum ApplicationType
    {
        Agent,
        Main,
        RemoteDesktopManager = Main
    }
}

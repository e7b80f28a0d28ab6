namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The state of the window at start.
    /// </summary>
    public enum StartupFormState
    {
        Default,
        LastState,
        Maximized,
        Minimized
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether remote commands run, and after which prompt.
    /// </summary>
    public enum RemoteCommandMode
    {
        Default,
        AlwaysAllow,
        Ask,
        DataSource,
        Disabled,
        HttpBrowserLinker,
        Local,
        Mode1,
        Mode3,
        Mode4,
        SessionAndRemoteActivity
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What closing all sessions does.
    /// </summary>
    public enum CloseAllConnectionAction
    {
        CloseAVWelcomePage
    }
}

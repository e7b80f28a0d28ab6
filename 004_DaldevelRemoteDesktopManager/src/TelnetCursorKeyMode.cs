namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the cursor keys send in a PuTTY session.
    /// </summary>
    public enum TelnetCursorKeyMode
    {
        Application,
        Normal,
        Applications = Application
    }
}

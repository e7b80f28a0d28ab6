namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the cursor keys send in a terminal session.
    /// </summary>
    public enum TerminalCursorKeyMode
    {
        Auto,
        Normal,
        Application,
        Default = Auto,
        NormalMode = Normal,
        CursorKeyMode = Application
    }
}

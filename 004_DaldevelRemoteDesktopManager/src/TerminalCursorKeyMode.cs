namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the cursor keys send in a terminal session.
    /// </summary>
    public enum TerminalCursorKeyMode
    {
        Default,
        Application,
        Auto,
        CursorKeyMode,
        Normal,
        NormalMode
    }
}

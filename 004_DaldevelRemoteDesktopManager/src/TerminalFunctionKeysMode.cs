namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the function keys send in a terminal session.
    /// </summary>
    public enum TerminalFunctionKeysMode
    {
        Auto,
        Linux,
        SCO,
        VT100,
        VT400,
        VT400WithXTermKeys,
        XTerm,
        Xenix,

        // Other names for the same values.
        Xterm = XTerm
    }
}

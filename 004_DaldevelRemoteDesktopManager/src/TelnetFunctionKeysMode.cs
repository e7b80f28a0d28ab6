namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the function keys send in a PuTTY session.
    /// </summary>
    public enum TelnetFunctionKeysMode
    {
        Linux,
        LinuxConsole,
        SCO,
        VT100,
        VT400,
        VT400WithXTermFunctionKeys,
        Xenix,
        Xterm,

        // Other names for the same values.
        XTerm = Xterm
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Home and End send in a terminal session.
    /// </summary>
    public enum TerminalHomeEndKeyMode
    {
        Default,
        Auto,
        RxvtEmulation,
        Standard,
        StandardLinuxXterm,
        XTerm
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Home and End send in a terminal session.
    /// </summary>
    public enum TerminalHomeEndKeyMode
    {
        Auto,
        StandardLinuxXterm,
        RxvtEmulation,
        Default = Auto,
        Standard = StandardLinuxXterm,
        XTerm = RxvtEmulation
    }
}

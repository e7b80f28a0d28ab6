namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Home and End send in a PuTTY session.
    /// </summary>
    public enum TelnetHomeEndKeysMode
    {
        StandardLinux,
        RxvtEmulation,
        VTXXX = StandardLinux,
        XTerm = RxvtEmulation
    }
}

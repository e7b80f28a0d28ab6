namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What Home and End send in a PuTTY session.
    /// </summary>
    public enum TelnetHomeEndKeysMode
    {
        RxvtEmulation,
        StandardLinux,
        VTXXX,
        XTerm
    }
}

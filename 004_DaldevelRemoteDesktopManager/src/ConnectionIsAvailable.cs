namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a host answered the online check.
    /// </summary>
    public enum ConnectionIsAvailable
    {
        Available,
        NotApplicable,
        NotAvailable,
        NotSupported,
        Offline,
        Online,
        Unknown
    }
}

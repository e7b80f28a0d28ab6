namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of validating a licence online.
    /// </summary>
    public enum ValidateLicenseOnlineResult
    {
        Error,
        ErrorBadEmail,
        ErrorBadSerial,
        ErrorBlackListed,
        InvalidEmail,
        Ok,
        Snitched
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of saving online.
    /// </summary>
    public enum RDMOSaveResult
    {
        AccessDenied,
        AlreadyExists,
        Error,
        InvalidData,
        InvalidReference,
        MaximumReached,
        SubscriptionExpired
    }
}

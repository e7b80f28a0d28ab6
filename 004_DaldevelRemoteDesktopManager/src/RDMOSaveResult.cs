namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Result of saving online.
    /// </summary>
    public enum RDMOSaveResult
    {
        Success,
        AccessDenied,
        AlreadyExists,
        Error,
        InvalidData,
        InvalidReference,
        MaximumReached,
        SubscriptionExpired
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The beyond trust password safe console request status values: Approved, Locked, NotRequested, PendingApproval.
    /// </summary>
    public enum BeyondTrustPasswordSafeConsoleRequestStatus
    {
        Approved,
        Locked,
        NotRequested,
        PendingApproval
    }
}

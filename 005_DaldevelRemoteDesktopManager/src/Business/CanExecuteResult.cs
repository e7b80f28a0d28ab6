namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The can execute result values: Allow, AllowedExecution, Authorized, NotAllowed, ....
    /// </summary>
    public enum CanExecuteResult
    {
        Allow,
        NotAllowed,
        Refused,
        TemporaryAccessPending,
        AllowedExecution = Allow,
        Authorized = Allow,
        Success = Allow
    }
}

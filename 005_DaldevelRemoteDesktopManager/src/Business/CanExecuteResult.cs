namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The can execute result values: Allow, AllowedExecution, Authorized, NotAllowed, ....
    /// </summary>
    public enum CanExecuteResult
    {
        Allow,
        AllowedExecution,
        Authorized,
        NotAllowed,
        Refused,
        Success,
        TemporaryAccessPending
    }
}

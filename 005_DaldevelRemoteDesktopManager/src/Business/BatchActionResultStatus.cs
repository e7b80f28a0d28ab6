namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The batch action result status values: Error, Failed, None, OK, ....
    /// </summary>
    public enum BatchActionResultStatus
    {
        Error,
        None,
        Skip,
        Success,
        Failed = Error,
        OK = Success
    }
}

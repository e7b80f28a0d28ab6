namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The access request action values: Connect, Execute, ExecuteConnection.
    /// </summary>
    public enum AccessRequestAction
    {
        Connect,
        Execute,
        ExecuteConnection
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection state type values: CheckedOut, CheckOut, Locked, LockEdit, ....
    /// </summary>
    public enum ConnectionStateType
    {
        CheckedOut,
        LockEdit,
        MarkAsClosed,
        Running,
        CheckOut = CheckedOut,
        Locked = LockEdit
    }
}

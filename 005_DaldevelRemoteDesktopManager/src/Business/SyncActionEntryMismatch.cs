namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The sync action entry mismatch values: MakeExpired, Move, Remove.
    /// </summary>
    public enum SyncActionEntryMismatch
    {
        MakeExpired,
        Move,
        Remove
    }
}

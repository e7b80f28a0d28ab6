namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What happened to an entry while offline, still to be sent to the data source. None means
    /// the entry is in sync. The offline engines and managers name the same changes in their own
    /// words.
    /// </summary>
    public enum OfflineAction
    {
        None = 0,
        New = 1,
        Changed = 2,
        Deleted = 3,
        PendingView = 4,

        Add = New,
        Create = New,
        OfflineInsert = New,
        PendingCreate = New,

        Modify = Changed,
        OfflineUpdate = Changed,
        PendingUpdate = Changed,
        Update = Changed,

        Remove = Deleted
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SaveDataRowResult
    {
        None,
        Failed,
        Added,
        Updated,
        Inserted,
        Fail,
        Success,
        Error,
        New,
        Cancel,
        Modified,
        NoChanges,
        Saved,
        Failure,
        NoSave
    }
}

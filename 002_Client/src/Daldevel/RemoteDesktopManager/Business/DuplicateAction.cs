namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DuplicateAction
    {
        OverwriteAll,
        Overwrite,
        None,
        DuplicateAll,
        Cancel,
        Ignore,
        Add,
        AddAll,
        SkipAll,
        Skip,
        Duplicate
    }
}

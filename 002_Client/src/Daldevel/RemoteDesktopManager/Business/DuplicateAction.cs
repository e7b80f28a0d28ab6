namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DuplicateAction
    {
        OverwriteAll,
        Overwrite,
        None,
        DuplicateAll,
        SkipAll,
        Skip,
        Duplicate,
        Cancel = None,
        Ignore = Skip,
        Add = Duplicate,
        AddAll = DuplicateAll
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the name of a duplicated entry is made.
    /// </summary>
    public enum DuplicateEntrySuffixMethod
    {
        None,
        Increment,
        Suffix
    }
}

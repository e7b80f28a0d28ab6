namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How KeePass entries are matched by name.
    /// </summary>
    public enum KeePassNameFilteringMode
    {
        Contains
    }
}

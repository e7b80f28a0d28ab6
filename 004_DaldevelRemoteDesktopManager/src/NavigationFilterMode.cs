namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the navigation filter matches entries.
    /// </summary>
    public enum NavigationFilterMode
    {
        All,
        Any,
        FullName
    }
}

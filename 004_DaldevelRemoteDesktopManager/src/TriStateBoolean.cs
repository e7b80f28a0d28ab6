namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A boolean that can also take the default.
    /// </summary>
    public enum TriStateBoolean
    {
        Default,
        FALSE,
        True
    }
}

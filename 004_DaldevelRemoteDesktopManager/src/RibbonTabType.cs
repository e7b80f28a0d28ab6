namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The ribbon tab selected.
    /// </summary>
    public enum RibbonTabType
    {
        Home
    }
}

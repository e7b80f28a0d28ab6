namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether an element of the window shows.
    /// </summary>
    public enum UIElementVisibility
    {
        Default
    }
}

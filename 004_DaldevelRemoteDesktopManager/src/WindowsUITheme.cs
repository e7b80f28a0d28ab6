namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The theme of the window.
    /// </summary>
    public enum WindowsUITheme
    {
        Black,
        Dark,
        Professional,
        System
    }
}

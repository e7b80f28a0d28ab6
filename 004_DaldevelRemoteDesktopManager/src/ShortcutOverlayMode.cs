namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How shortcuts are marked on images.
    /// </summary>
    public enum ShortcutOverlayMode
    {
        None
    }
}

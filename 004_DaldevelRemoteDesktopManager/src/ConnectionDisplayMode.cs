namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where an entry opens: embedded in a tab, undocked, external or full screen.
    /// </summary>
    public enum ConnectionDisplayMode
    {
        None,
        Default,
        Custom,
        Embed,
        Embedded,
        External,
        Fullscreen,
        NewTab,
        OpenEmbedded,
        OpenInTab,
        OpenUndocked,
        Tab,
        Undocked,
        UseProfile,
        Window
    }
}

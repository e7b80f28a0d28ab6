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
        Embedded,
        External,
        Fullscreen,
        OpenInTab,
        Undocked,
        UseProfile,
        Window,
        Embed = Embedded,
        OpenEmbedded = Embedded,
        NewTab = OpenInTab,
        Tab = OpenInTab,
        OpenUndocked = Undocked
    }
}

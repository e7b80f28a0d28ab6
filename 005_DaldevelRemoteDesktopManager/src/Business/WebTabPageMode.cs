namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether the web browser of an entry shows its tabs: as set by default, always or never.
    /// </summary>
    public enum WebTabPageMode
    {
        Default,
        Show,
        Hide
    }
}

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of an add-on.
    /// </summary>
    public enum AddOnType
    {
        Session,
        VPN,
        Import,
        SessionTool,
        ApplicationTool,
        DataSource,
        DataEntry
    }
}

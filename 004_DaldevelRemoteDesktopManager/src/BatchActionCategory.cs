namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The category a batch action is listed under.
    /// </summary>
    public enum BatchActionCategory
    {
        None,
        Apply,
        AutomaticWeb,
        ConvertTo,
        Hierarchy,
        SubConnection
    }
}

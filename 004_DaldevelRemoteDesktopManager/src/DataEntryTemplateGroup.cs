namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The group a data entry template is listed under; no group has a name of its own yet.
    /// </summary>
    public enum DataEntryTemplateGroup
    {
        Default = 0
    }
}

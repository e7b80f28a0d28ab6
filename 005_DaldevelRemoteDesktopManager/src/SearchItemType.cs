namespace Daldevel.RemoteDesktopManager
{
    public enum SearchItemType
    {
        ConnectionType,
        CreationDate,
        GroupName,
        ModificationDate,
        Name,
        Description,
        Version,
        SearchTerm
    }
}

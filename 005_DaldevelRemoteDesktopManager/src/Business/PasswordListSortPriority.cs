namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordListSortPriority
    {
        None,
        Insertion,
        User,
        Description,
        ByName,
        ByDescription
    }
}

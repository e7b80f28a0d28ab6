namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SecurityManagementOpenMode
    {
        Licenses,
        Repositories,
        Users,
        Roles,
        Repository,
        User,
        Group
    }
}

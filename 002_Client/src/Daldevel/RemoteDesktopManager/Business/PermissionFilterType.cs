namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PermissionFilterType
    {
        All,
        Roles,
        Users,
        Permission,
        Role = Roles,
        User = Users
    }
}

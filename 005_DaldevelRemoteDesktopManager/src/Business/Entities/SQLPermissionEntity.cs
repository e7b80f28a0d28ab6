namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The SQL Server roles and grants of a database user.
    /// </summary>
    public class SQLPermissionEntity
    {
        public SQLPermissionGrantEntity[] Grants { get; set; }

        public SQLPermissionRoleEntity[] Roles { get; set; }
    }
}

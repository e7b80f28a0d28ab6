namespace Daldevel.RemoteDesktopManager.Business.Interfaces
{
    /// <summary>
    /// The data source permissions being edited: read per right, changed per right, and handed back
    /// whole to be saved.
    /// </summary>
    public interface IPermissionsProvider
    {
        DataSourcePermission[] Permissions { get; set; }

        PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right);

        void SetPermissions(PermissionDataSourceSecurityRoleInfo roleInfo);
    }
}

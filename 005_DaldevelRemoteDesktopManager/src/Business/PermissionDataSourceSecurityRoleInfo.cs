namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Who holds a data source right: its override and, when roles are selected, the roles.
    /// </summary>
    public class PermissionDataSourceSecurityRoleInfo
    {
        public PermissionDataSourceSecurityRoleInfo(SecurityRoleDataSourceRight right)
        {
            Right = right;
        }

        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleDataSourceRight Right { get; }

        public string[] Roles { get; set; }

        public DataSourcePermission ToPermission()
        {
            return new DataSourcePermission
            {
                Right = Right,
                Override = Override,
                Roles = Roles
            };
        }
    }
}

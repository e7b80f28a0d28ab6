namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Who holds a right on an entry: its override and, when roles are selected, the roles.
    /// </summary>
    public class PermissionSecurityRoleInfo
    {
        public PermissionSecurityRoleInfo(SecurityRoleRight right)
        {
            Right = right;
        }

        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleRight Right { get; }

        public string[] Roles { get; set; }
    }
}

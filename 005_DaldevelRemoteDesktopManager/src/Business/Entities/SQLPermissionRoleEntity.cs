namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A database role a user is a member of.
    /// </summary>
    public class SQLPermissionRoleEntity
    {
        public string Role { get; set; }

        public string Username { get; set; }
    }
}

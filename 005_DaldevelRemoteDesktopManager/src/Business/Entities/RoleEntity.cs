namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A role: a user entry of type Role that other users are made members of.
    /// </summary>
    public class RoleEntity : UserEntity
    {
        public RoleEntity()
        {
        }

        public RoleEntity(UserAccountEntity userAccount, UserSecurityEntity userSecurity, UserProfileEntity userProfile)
            : base(userAccount, userSecurity, userProfile)
        {
        }

        /// <summary>
        /// A new role with its security, account and profile parts in place.
        /// </summary>
        public static new RoleEntity Create()
        {
            var role = new RoleEntity
            {
                UserSecurity = new UserSecurityEntity(),
                UserAccount = new UserAccountEntity(),
                UserProfile = new UserProfileEntity()
            };
            role.UserSecurity.UserType = UserType.Role;
            return role;
        }
    }
}

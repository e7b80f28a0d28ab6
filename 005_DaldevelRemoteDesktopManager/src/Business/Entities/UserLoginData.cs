using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a data source keeps to check a user's password: the hash, its salt and format.
    /// </summary>
    public class UserLoginData
    {
        public UserEntityPasswordFormat PasswordFormat { get; set; }

        public string PasswordHash { get; set; }

        public string Salt { get; set; }

        public ServerUserType ServerUserType { get; set; }

        public Guid UserID { get; set; }
    }
}

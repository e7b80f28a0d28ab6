using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Models
{
    /// <summary>
    /// The few fields of a user that a user list shows.
    /// </summary>
    public class UserListItem
    {
        public string Email { get; set; }

        public string FullName { get; set; }

        public string GravatarEmail { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Serial { get; set; }

        public static UserListItem Create(UserEntity user)
        {
            return new UserListItem
            {
                ID = user.ID,
                Name = user.Name,
                FullName = user.FullName,
                Email = user.UserAccount?.Email,
                GravatarEmail = user.UserProfile?.GravatarEmail,
                Serial = user.UserProfile?.Serial
            };
        }
    }
}

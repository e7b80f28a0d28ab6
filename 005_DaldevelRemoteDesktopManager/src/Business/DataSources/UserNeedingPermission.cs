/*
 * Plain holder pairing a user name and user entity with an array of role names.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class UserNeedingPermission
    {
        public string Name { get; set; }
        public UserEntity Entity { get; set; }
        public string[] Roles { get; set; }
    }
}

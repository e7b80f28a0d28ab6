using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A user or role and the rights it has on a security group.
    /// </summary>
    public class SecurityGroupAssignment
    {
        public bool Add { get; set; }

        public bool Delete { get; set; }

        public bool Edit { get; set; }

        public string Email { get; set; }

        public string GravatarEmail { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsRole { get; set; }

        public string Name { get; set; }

        public Guid UserId { get; set; }

        public bool View { get; set; }
    }
}

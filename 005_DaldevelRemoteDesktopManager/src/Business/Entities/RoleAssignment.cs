using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether a user is a member of a role, as listed for the role's assignments.
    /// </summary>
    public class RoleAssignment
    {
        public string Email { get; set; }

        public string FullName { get; set; }

        public string GravatarEmail { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsMember { get; set; }

        public bool IsRole { get; set; }

        public string Name { get; set; }

        public Guid UserId { get; set; }
    }
}

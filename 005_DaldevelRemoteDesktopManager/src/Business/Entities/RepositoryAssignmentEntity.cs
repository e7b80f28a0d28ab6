using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether a user or role is a member of a vault, as listed for the vault's assignments.
    /// </summary>
    public class RepositoryAssignmentEntity
    {
        public string Description { get; set; }

        public string Email { get; set; }

        public string GravatarEmail { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsMember { get; set; }

        public bool IsRole { get; set; }

        public string Name { get; set; }

        public Guid RepositoryId { get; set; }

        public Guid UserId { get; set; }
    }
}

using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether a user is assigned a license serial, as listed for the license's users.
    /// </summary>
    public class LicenseAssignmentEntity
    {
        public string Description { get; set; }

        public bool HasActiveLicenseForSameProduct { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsMember { get; set; }

        public string Name { get; set; }

        public string Serial { get; set; }

        public Guid UserId { get; set; }
    }
}

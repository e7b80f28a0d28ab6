using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A request for temporary access to an entry, and its answer.
    /// </summary>
    public class AccessRequestEntity
    {
        public DateTime AuthorizationDate { get; set; }

        public DateTime? AuthorizationExpirationDate { get; set; }

        public string AuthorizationMessage { get; set; }

        public string AuthorizedDurationDisplay { get; set; }

        public string AuthorizedLoggedUserName { get; set; }

        public string AuthorizedUserID { get; set; }

        public string AuthorizedUserName { get; set; }

        public string ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ID { get; set; }

        public DateTime LocalRequestedDate { get; set; }

        public bool Locked { get; set; }

        public string LockedByID { get; set; }

        public string RequestMessage { get; set; }

        public AccessRequestAction RequestedAction { get; set; }

        public DateTime RequestedDate { get; set; }

        public string RequestedDuration { get; set; }

        public string RequestedDurationDisplay { get; set; }

        public DateTime RequestedExpirationDate { get; set; }

        public string RequestedLoggedUserName { get; set; }

        public string RequestedToID { get; set; }

        public string RequestedUserID { get; set; }

        public string RequestedUserName { get; set; }

        public AccessRequestStatus Status { get; set; }
    }
}

using System;
using System.Linq;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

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

        public TimeSpan RequestedDuration { get; set; }

        public string RequestedDurationDisplay { get; set; }

        public DateTime RequestedExpirationDate { get; set; }

        public string RequestedLoggedUserName { get; set; }

        public string RequestedToID { get; set; }

        public string RequestedUserID { get; set; }

        public string RequestedUserName { get; set; }

        public AccessRequestStatus Status { get; set; }

        /// <summary>
        /// Approved and not yet expired: the access it grants is in force.
        /// </summary>
        public bool IsActive()
        {
            return Status == AccessRequestStatus.Approved && (!AuthorizationExpirationDate.HasValue || AuthorizationExpirationDate.Value > DateTime.UtcNow);
        }

        public bool IsPending()
        {
            return Status == AccessRequestStatus.Pending;
        }

        /// <summary>
        /// Whether the text (any case) is in the entry name, the users or the messages of the request;
        /// an empty text matches every request.
        /// </summary>
        public bool SearchPropertyValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return new[] { ConnectionName, RequestedUserName, RequestedLoggedUserName, AuthorizedUserName, AuthorizedLoggedUserName, RequestMessage, AuthorizationMessage }
                .Any(value => value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}

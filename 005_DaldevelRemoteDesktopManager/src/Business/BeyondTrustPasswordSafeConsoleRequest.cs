using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A request for a password made to the BeyondTrust Password Safe console.
    /// </summary>
    public class BeyondTrustPasswordSafeConsoleRequest
    {
        public string AccessType { get; set; }

        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string AccountNameFull { get; set; }

        public DateTime? ApprovedDate { get; set; }

        public DateTime? CanceledDate { get; set; }

        public DateTime? ExpiresDate { get; set; }

        public string Reason { get; set; }

        public string RequestId { get; set; }

        public DateTime? RequestReleaseDate { get; set; }

        public string Status { get; set; }

        public string SystemId { get; set; }

        public string SystemName { get; set; }
    }
}

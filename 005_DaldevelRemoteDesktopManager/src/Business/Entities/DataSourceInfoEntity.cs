using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Information on a data source: its name, version and size.
    /// </summary>
    public class DataSourceInfoEntity
    {
        public bool AllowAttachments { get; set; }

        public bool AllowConnectionLogs { get; set; }

        public bool AllowSharing { get; set; }

        public string Description { get; set; }

        public DateTime? LicenseExpiration { get; set; }

        public string Name { get; set; }

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public int AttachmentSize { get; set; }

        public int ConnectionCount { get; set; }

        public Guid ID { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsTrial { get; set; }

        public string License { get; set; }

        public int MaxAttachmentSize { get; set; }

        public int MaxConnectionCount { get; set; }

        public int MaxUserCount { get; set; }

        public int UserCount { get; set; }
    }
}

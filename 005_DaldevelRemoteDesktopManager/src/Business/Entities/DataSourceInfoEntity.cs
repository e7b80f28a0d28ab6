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

        public DateTime LicenseExpiration { get; set; }

        public string Name { get; set; }

        public RDMOSubscriptionType SubscriptionType { get; set; }
    }
}

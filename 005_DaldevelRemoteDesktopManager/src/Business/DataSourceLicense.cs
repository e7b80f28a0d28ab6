using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A licence kept in a data source, with its serial and the users it is given to.
    /// </summary>
    public class DataSourceLicense
    {
        public int Count { get; set; }

        public string EndDate { get; set; }

        public bool ExpiringSoon { get; set; }

        public string ID { get; set; }

        public bool IsAutoAssigned { get; set; }

        public bool IsEmpty { get; set; }

        public bool IsExpired { get; set; }

        public bool IsIncomplete { get; set; }

        public bool IsInfinit { get; set; }

        public bool IsRemoteDesktopManager { get; set; }

        public bool IsSubscription { get; set; }

        public bool IsValid { get; set; }

        public DataSourceLicenseInfo License { get; set; } = new DataSourceLicenseInfo();

        public string LicenseDescription { get; set; }

        public string MaximumUsers { get; set; }

        public string MaximumUsersLabel { get; set; }

        public string ProductName { get; set; }

        public string Serial { get; set; }

        public string SmallImage { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of data source license license settings entries, kept on the entry.
    /// </summary>
    public class DataSourceLicenseInfo
    {
        public DateTime? ExpirationDate { get; set; }

        public bool IsFree { get; set; }

        public ProductLicense.ProductNames ProductName { get; set; }
    }
}

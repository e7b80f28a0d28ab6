using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A licence kept in a data source, with its serial and the users it is given to.
    /// </summary>
    public class DataSourceLicense
    {
        public DataSourceLicense()
        {
        }

        /// <summary>
        /// A licence typed in by a user. Its serial is kept as typed; no serial is recognised here,
        /// so it stays not valid until the data source that checks licences reads it.
        /// </summary>
        public DataSourceLicense(string serial)
        {
            Serial = serial;
        }

        public int Count { get; set; }

        public DateTime EndDate { get; set; }

        public bool ExpiringSoon { get; set; }

        public Guid ID { get; set; }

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

        public int MaximumUsers { get; set; }

        public string MaximumUsersLabel { get; set; }

        public string ProductName { get; set; }

        public string Serial { get; set; }

        [XmlIgnore]
        public IImage SmallImage { get; set; }

        /// <summary>
        /// How many users the licence is given to in the current data source.
        /// </summary>
        public int GetActiveUserCount()
        {
            return UserManager.GetLicenseUsers(Serial)?.Count(u => u.IsMember) ?? 0;
        }

        /// <summary>
        /// The image of the licence's state: expired, expiring soon, or in force.
        /// </summary>
        public IImage GetStatusImage()
        {
            if (!IsValid || IsExpired)
            {
                return ImageResources.StatusExpiredSmall;
            }

            return ExpiringSoon ? ImageResources.StatusWarningSmall : ImageResources.StatusSuccessSmall;
        }
    }
}

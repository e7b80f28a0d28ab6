/*
 * Reports data entries whose software renewal has expired or falls within a user-set number of
 * days. Expired status comes from the entry's own flag, while IsExpiring compares the rounded-up
 * count from GetExpirationDays with the NotificationExpiringSoftwareRenewalDays option. Refresh
 * scans the main cache and, when present, the private vault cache; View selects the entry.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredSofwareRenewalDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredSofwareRenewalDescriptor() : base("ExpiredSofwareRenewal", null, null) { }

        /// <summary>
        /// Returns the days until SoftwareExpiration, rounded up, or -1 when there is no entry or
        /// no date; for example, 4.1 days ahead gives 5.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue)
            {
                return -1;
            }

            return (int)Math.Ceiling((connection.DataEntry.SoftwareExpiration.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue)
            {
                return false;
            }

            // A window below 1 day turns the expiring warning off.
            if (OptionManager.Options.NotificationExpiringSoftwareRenewalDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);

            // For example, with a window of 30, 29.5 days left gives 30 and is reported, while
            // 30.5 gives 31 and is not.
            return days > 0 && days <= OptionManager.Options.NotificationExpiringSoftwareRenewalDays;
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> notificationInfos = new List<NotificationInfo>();

            ConnectionEngine dataSourceEngine = EngineCurrencyManager.DataSourceEngine;
            this.Process(dataSourceEngine.ConnectionsCache, ConnectionDataSourceDestination.MainCache, notificationInfos);

            // The private vault cache is read only when the data source supports it and its engine
            // is loaded.
            if (dataSourceEngine.DataSource.Security.IsPrivateVaultSupported
                && EngineCurrencyManager.PrivateVaultEngine != null)
            {
                this.Process(EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache, ConnectionDataSourceDestination.PrivateVaultCache, notificationInfos);
            }

            return notificationInfos.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.SelectConnection(notification.Connection.ID.ToString());
            return true;
        }

        private void Process(Connection[] connections, ConnectionDataSourceDestination destination, List<NotificationInfo> result)
        {
            foreach (Connection connection in connections)
            {
                // Null cache slots are skipped.
                if (connection == null)
                {
                    continue;
                }

                NotificationInfo notification = null;

                // Expired is decided by the entry's IsExpiredSoftwareRenewal flag and is checked
                // first, so an entry yields at most one notification.
                if (connection.IsExpiredSoftwareRenewal)
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiredRenewal, NotificationInfoType.Expired, NotificationInfoLevel.Error,
                        ImageResources.DataEntrySerialSmall);
                }
                else if (NotificationExpiredSofwareRenewalDescriptor.IsExpiring(connection))
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiringSoftware, NotificationInfoType.Expired, NotificationInfoLevel.Warning,
                        ImageResources.DataEntrySerialSmall);
                    // Only the expiring case carries a day count; expired notifications keep -1.
                    notification.Days = NotificationExpiredSofwareRenewalDescriptor.GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    // The date is the renewal date for both levels.
                    notification.Date = connection.DataEntry.SoftwareExpiration;
                    notification.Connection = connection;
                    notification.SourceDestination = destination;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }
        }
    }
}

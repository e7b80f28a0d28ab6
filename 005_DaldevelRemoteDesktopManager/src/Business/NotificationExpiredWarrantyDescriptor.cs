/*
 * Reports entries whose warranty has ended or ends within a user-set number of days. The ended
 * state comes from the entry's IsExpiredWarranty flag; IsExpiring compares the rounded-up count
 * from GetExpirationDays with the NotificationExpiringWarrantyDays option. Refresh walks the main
 * cache and, if available, the private vault cache; View selects the entry.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredWarrantyDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredWarrantyDescriptor() : base("ExpiredWarranty", null, null) { }

        /// <summary>
        /// Returns the days until the warranty ends, rounded up, or -1 when the entry or its
        /// warranty date is missing; for example, 0.3 days ahead gives 1.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue)
            {
                return -1;
            }

            return (int)Math.Ceiling((connection.MetaInformation.Warranty.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue)
            {
                return false;
            }

            // A configured window under 1 disables warranty warnings entirely.
            if (OptionManager.Options.NotificationExpiringWarrantyDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);

            // With a 60-day window, 59.2 days left gives 60 and is reported, while 60.2 gives 61
            // and is not; a count of 0 or less never counts as expiring.
            return days > 0 && days <= OptionManager.Options.NotificationExpiringWarrantyDays;
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> notificationInfos = new List<NotificationInfo>();

            ConnectionEngine dataSourceEngine = EngineCurrencyManager.DataSourceEngine;
            this.Process(dataSourceEngine.ConnectionsCache, ConnectionDataSourceDestination.MainCache, notificationInfos);

            // The private vault is included only if the data source supports one and its engine
            // exists.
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
                if (connection == null)
                {
                    continue;
                }

                NotificationInfo notification = null;

                // The entry's own flag decides the ended case, and it takes precedence, so each
                // entry produces at most one notification.
                if (connection.IsExpiredWarranty)
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiredWarranty, NotificationInfoType.Expired, NotificationInfoLevel.Error,
                        ImageResources.SectionHardwareSmall);
                }
                else if (NotificationExpiredWarrantyDescriptor.IsExpiring(connection))
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiringWarranty, NotificationInfoType.Expired, NotificationInfoLevel.Warning,
                        ImageResources.SectionHardwareSmall);
                    // The day count is set only for the warning level; errors keep -1.
                    notification.Days = NotificationExpiredWarrantyDescriptor.GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    // Both levels carry the warranty end date.
                    notification.Date = connection.MetaInformation.Warranty;
                    notification.Connection = connection;
                    notification.SourceDestination = destination;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }
        }
    }
}

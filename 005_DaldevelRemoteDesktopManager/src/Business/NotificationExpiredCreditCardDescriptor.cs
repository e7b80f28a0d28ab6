/*
 * Reports credit-card entries that have expired or that expire within 90 days. GetExpirationDays
 * gives a rounded-up day count only for data entries that hold a credit card with an expiration
 * date, and IsExpired and IsExpiring classify that count. Refresh scans the main cache and, when
 * available, the private vault cache; View selects the entry.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredCreditCardDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredCreditCardDescriptor() : base("ExpiredCreditCard", null, null) { }

        /// <summary>
        /// Returns null for anything that is not a credit-card data entry with a date; otherwise it
        /// returns the days until expiration, rounded up. For example, 10.2 days ahead gives 11,
        /// and 3.5 days past gives -3.
        /// </summary>
        public static int? GetExpirationDays(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry 
                                   || connection.DataEntry.Find(DataEntryConnectionType.CreditCard, string.Empty) == null
                                   || !connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return null;
            }

            return (int)Math.Ceiling((connection.DataEntry.CreditCardExpirationDate.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpired(Connection connection)
        {
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return false;
            }

            int? days = GetExpirationDays(connection);

            // A null count (not a credit card) counts as not expired; a count of 0 satisfies
            // neither this test nor IsExpiring.
            return days != null && days < 0;
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return false;
            }

            int? days = GetExpirationDays(connection);

            // Expiring means 1 to 90 days left, inclusive; for example, 90.4 days rounds up to 91
            // and is not reported yet.
            return days != null && days > 0 && days <= 90;
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> notificationInfos = new List<NotificationInfo>();

            ConnectionEngine dataSourceEngine = EngineCurrencyManager.DataSourceEngine;
            Process(dataSourceEngine.ConnectionsCache, ConnectionDataSourceDestination.MainCache, notificationInfos);

            if (dataSourceEngine.DataSource.Security.IsPrivateVaultSupported
                && EngineCurrencyManager.PrivateVaultEngine != null)
            {
                Process(EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache, ConnectionDataSourceDestination.PrivateVaultCache, notificationInfos);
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

                // Expired is checked first, so an entry yields at most one notification.
                if (IsExpired(connection))
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.Expired, NotificationInfoLevel.Error,
                        ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(connection))
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.Expired, NotificationInfoLevel.Warning,
                        ImageResources.DataEntryCreditCardSmall);
                    // IsExpiring just returned true, so the count has a value here and
                    // GetValueOrDefault does not fall back to 0.
                    notification.Days = GetExpirationDays(connection).GetValueOrDefault();
                }

                if (notification != null)
                {
                    // The notification date is the card's expiration date, not the entry's own
                    // expiration.
                    notification.Date = connection.DataEntry.CreditCardExpirationDate;
                    notification.Connection = connection;
                    notification.SourceDestination = destination;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }
        }
    }
}

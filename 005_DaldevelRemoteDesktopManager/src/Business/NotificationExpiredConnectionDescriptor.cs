/*
 * Builds notifications for entries whose expiration date has passed or is near. Refresh scans the
 * main data source cache, and it also scans the private vault cache when the data source supports
 * a private vault and one is loaded. Process adds one NotificationInfo per matching entry, tagged
 * with the cache it came from, and View selects the entry in the app.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredConnectionDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredConnectionDescriptor() : base("ExpiredConnection", null, null) { }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> notificationInfos = new List<NotificationInfo>();

            ConnectionEngine dataSourceEngine = EngineCurrencyManager.DataSourceEngine;
            this.Process(dataSourceEngine.ConnectionsCache, ConnectionDataSourceDestination.MainCache, notificationInfos);

            // Both checks are needed, because a data source can support private vaults while
            // PrivateVaultEngine is still null.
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
            // Null slots in the cache array are skipped.
            foreach (Connection connection in connections)
            {
                if (connection == null)
                {
                    continue;
                }

                NotificationInfo notification = null;

                // Expired is checked before expiring; either the status manager or the entry's own
                // flag can mark the entry expired.
                if (ConnectionStatusManager.IsExpired(connection) || connection.IsExpired)
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiredEntry, NotificationInfoType.Expired, NotificationInfoLevel.Error,
                        ImageService.GetSmallImage(connection));
                }
                else if (ConnectionStatusManager.IsExpiring(connection))
                {
                    notification = this.CreateNotificationInfo(MsgResources.NotiticationExpiringEntry, NotificationInfoType.Expired, NotificationInfoLevel.Warning, 
                        ImageService.GetSmallImage(connection));
                    // Only expiring entries get a day count; expired ones keep the
                    // NotificationInfo default of -1.
                    notification.Days = ConnectionStatusManager.GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    // Fields shared by both levels are filled once here; setting Connection also
                    // sets Group.
                    notification.Date = connection.MetaInformation.Expiration;
                    notification.Connection = connection;
                    notification.SourceDestination = destination;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }
        }
    }
}

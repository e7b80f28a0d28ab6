using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The statuses an entry can carry (Connection.Status holds the status ID, an empty status is
    /// the default one) and the expiration checks of entries, warranties and passports.
    /// </summary>
    public static class ConnectionStatusManager
    {
        private const string DefaultStatusID = "{B299F468-BC24-43cb-9417-4FEDFC813E7C}";
        private const string DisabledStatusID = "{793ADF52-D508-45FE-B9C7-3F7601B6EAEE}";
        private const string ExpiredStatusID = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
        private const string LockedStatusID = "{84555F4C-2CE0-4134-A585-E88673563B7B}";
        private const string WarningStatusID = "{05DDF11B-D851-4040-9649-1D542F1EF459}";

        /// <summary>
        /// The default status comes first; it is the one that clears the status of an entry.
        /// </summary>
        public static ConnectionStatusDescriptor[] ConnectionStatusDecriptors { get; } =
        {
            new ConnectionStatusDescriptor { ID = DefaultStatusID, Behavior = ConnectionStatusBehavior.Default },
            new ConnectionStatusDescriptor { ID = DisabledStatusID, Behavior = ConnectionStatusBehavior.Default },
            new ConnectionStatusDescriptor { ID = ExpiredStatusID, Behavior = ConnectionStatusBehavior.PostExpiration },
            new ConnectionStatusDescriptor { ID = LockedStatusID, Behavior = ConnectionStatusBehavior.Lock },
            new ConnectionStatusDescriptor { ID = WarningStatusID, Behavior = ConnectionStatusBehavior.Default },
        };

        public static ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection)
        {
            var descriptor = connection == null ? null : ConnectionStatusDecriptors.FirstOrDefault(d => d.ID == connection.Status);
            return descriptor?.Behavior ?? ConnectionStatusBehavior.Default;
        }

        public static string GetConnectionStatusDefaultMessage(string status)
        {
            return status == ExpiredStatusID ? MsgResources.ThisEntryIsExpired : string.Empty;
        }

        /// <summary>
        /// The name shown for a status; an ID that is none of the known ones is shown as it is.
        /// </summary>
        public static string GetConnectionStatusText(string status)
        {
            switch (status)
            {
                case null:
                case "":
                case DefaultStatusID:
                    return UIResources.lblDefault;
                case DisabledStatusID:
                    return "Disabled";
                case ExpiredStatusID:
                    return "Expired";
                case LockedStatusID:
                    return UIResources.lblLocked;
                case WarningStatusID:
                    return "Warning";
                default:
                    return status;
            }
        }

        /// <summary>
        /// Days left until the entry's expiration date, rounded up; -1 when it has none.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection?.MetaInformation?.Expiration == null)
            {
                return -1;
            }

            return (int)Math.Ceiling((connection.MetaInformation.Expiration.Value - DateTime.Now).TotalDays);
        }

        public static bool IsDefault(Connection connection)
        {
            return connection != null && IsDefault(connection.Status);
        }

        public static bool IsDefault(string status)
        {
            return string.IsNullOrEmpty(status) || status == DefaultStatusID;
        }

        public static bool IsDisabled(Connection connection)
        {
            return connection?.Status == DisabledStatusID;
        }

        public static bool IsExpired(Connection connection)
        {
            return connection?.Status == ExpiredStatusID;
        }

        /// <summary>
        /// Expired by status, by expiration date, or by warranty or passport date.
        /// </summary>
        public static bool IsExpiredAny(Connection connection)
        {
            return IsExpired(connection) || IsExpiredDate(connection) || IsExpiredWarranty(connection) || IsExpiredPassport(connection);
        }

        public static bool IsExpiredOrExpiringConnection(Connection connection)
        {
            return IsExpired(connection) || IsExpiredDate(connection) || IsExpiring(connection);
        }

        public static bool IsExpiredOrExpiringPassport(Connection connection)
        {
            return IsExpiredPassport(connection) || IsExpiringPassport(connection);
        }

        public static bool IsExpiredOrExpiringWarranty(Connection connection)
        {
            return IsExpiredWarranty(connection) || IsExpiringWarranty(connection);
        }

        public static bool IsExpiredPassport(Connection connection)
        {
            return GetPassportExpirationDays(connection) is int days && days <= 0;
        }

        public static bool IsExpiredWarranty(Connection connection)
        {
            return connection?.MetaInformation?.Warranty != null && connection.MetaInformation.Warranty.Value <= DateTime.Now;
        }

        /// <summary>
        /// The expiration date falls within the notification window (a window below 1 day turns
        /// the warning off). An entry already expired is not expiring.
        /// </summary>
        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || IsExpired(connection) || OptionManager.Options.NotificationExpiringDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);
            return days > 0 && days <= OptionManager.Options.NotificationExpiringDays;
        }

        public static bool IsExpiringAny(Connection connection)
        {
            return IsExpiring(connection) || IsExpiringWarranty(connection) || IsExpiringPassport(connection);
        }

        public static bool IsExpiringPassport(Connection connection)
        {
            if (OptionManager.Options.NotificationExpiringPassportDays < 1)
            {
                return false;
            }

            return GetPassportExpirationDays(connection) is int days && days > 0 && days <= OptionManager.Options.NotificationExpiringPassportDays;
        }

        public static bool IsExpiringWarranty(Connection connection)
        {
            return NotificationExpiredWarrantyDescriptor.IsExpiring(connection);
        }

        public static bool IsLocked(Connection connection)
        {
            return connection?.Status == LockedStatusID;
        }

        /// <summary>
        /// Locked for this user: the user who locked the entry and administrators may still use it.
        /// </summary>
        public static bool IsLocked(Connection connection, string userName, bool isAdministrator)
        {
            return IsLocked(connection) && !isAdministrator && !string.Equals(connection.StatusLockedBy, userName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsWarning(Connection connection)
        {
            return connection?.Status == WarningStatusID;
        }

        private static bool IsExpiredDate(Connection connection)
        {
            return connection?.MetaInformation?.Expiration != null && connection.MetaInformation.Expiration.Value <= DateTime.Now;
        }

        /// <summary>
        /// Only passport entries with a passport date set have one.
        /// </summary>
        private static int? GetPassportExpirationDays(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry
                || connection.DataEntry?.Find(DataEntryConnectionType.Passport) == null
                || connection.DataEntry.PassportExpiration == DateTime.MinValue)
            {
                return null;
            }

            return (int)Math.Ceiling((connection.DataEntry.PassportExpiration - DateTime.Now).TotalDays);
        }
    }
}

/*
 * Holds one notification row for display: its text, level, type and image, an optional day count
 * and date, and the entry and cache it came from.
 */
using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationInfo
    {
        /// <summary>
        /// Backing field, so the setter can also update Group.
        /// </summary>
        private Connection connection;



        public NotificationInfo()
        {
            // -1 means no day count; descriptors set Days only for expiring or trial notices.
            Days = -1;
        }

        public Connection Connection
        {
            get
            {
                return connection;
            }

            // Keeps Group in step with the entry's main group, and sets it to empty when the entry
            // is cleared to null.
            set
            {
                connection = value;

                if (value == null)
                {
                    Group = string.Empty;
                    return;
                }

                Group = value.GroupMain;
            }
        }

        public DateTime? Date { get; set; }

        public int Days { get; set; }

        public string DescriptorID { get; set; }

        public string Details { get; set; }

        public string Group { get; set; }

        public NotificationInfoLevel Level { get; set; }

        public NotificationInfoType NotificationType { get; set; }

        /// <summary>
        /// Localized on every read from the current Level.
        /// </summary>
        public string LevelText => LocalizationService.GetEnumText(Level);

        public string LicenseID { get; set; }

        public string NotificationTypeText => LocalizationService.GetEnumText(NotificationType);

        public IImage SmallImage { get; set; }

        public ConnectionDataSourceDestination SourceDestination { get; set; }

        public string SourceName { get; set; }

        public string Text { get; set; }

        public string TodoID { get; set; }
    }
}

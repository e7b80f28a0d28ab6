/*
 * Base for notification sources: each subclass passes a fixed ID, overrides Refresh to produce
 * NotificationInfo items through CreateNotificationInfo, and overrides View to act when one of
 * them is opened.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationInfoDescriptor
    {
        public NotificationInfoDescriptor(string descriptorID, IImage smallImage, IImage largeImage)
        {
            ID = descriptorID;
            SmallImage = smallImage;
            LargeImage = largeImage;
        }

        /// <summary>
        /// False unless a subclass lets the user dismiss its notices.
        /// </summary>
        public virtual bool CanIgnore => false;

        public string ID { get; private set; }

        public IImage LargeImage { get; private set; }

        public IImage SmallImage { get; private set; }

        public virtual NotificationInfo[] Refresh()
        {
            return new NotificationInfo[0];
        }

        /// <summary>
        /// The default View selects the notification's entry and returns true; without an entry it
        /// does nothing and returns false.
        /// </summary>
        public virtual bool View(NotificationInfo notification)
        {
            if (notification?.Connection != null)
            {
                ActionService.SelectConnection(notification.Connection.ID.ToString());
                return true;
            }

            return false;
        }

        protected NotificationInfo CreateNotificationInfo(string text, NotificationInfoType notificationType, NotificationInfoLevel level, IImage image)
        {
            var info = new NotificationInfo();
            // Each notification records the ID of the descriptor that created it.
            info.DescriptorID = ID;
            info.Text = text;
            info.NotificationType = notificationType;
            info.Level = level;

            // A null image falls back to the generic notification icon.
            if (image == null)
            {
                info.SmallImage = ImageResources.RibbonNotificationSmall;
            }
            else
            {
                info.SmallImage = image;
            }

            return info;
        }
    }
}

/*
 * Contract for posting user notifications, adding and removing UserNotificationDelegate observers,
 * and showing a status tooltip with a title, message and image.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public delegate void UserNotificationDelegate(Core.IUserNotification notification);

    public interface IUserNotificationService : IService
    {
        void AddObserver(UserNotificationDelegate notificationDelegate);
        void Post(Core.IUserNotification notification);
        void RemoveObserver(UserNotificationDelegate notificationDelegate);
        void ShowStatusToolTip(string title, string message, IImage image);
    }
}

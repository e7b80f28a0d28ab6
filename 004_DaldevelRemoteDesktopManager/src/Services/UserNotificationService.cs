/*
 * Keeps a set of notification callbacks and calls each of them when a notification is posted;
 * ShowStatusToolTip builds a simple notification and posts it the same way.
 */
using System.Collections.Generic;
using Core;
using Core.Graphics;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class UserNotificationService : IUserNotificationService
    {
        /// <summary>
        /// Because this is a HashSet, adding the same delegate twice registers it once; every
        /// access locks this set.
        /// </summary>
        private readonly HashSet<UserNotificationDelegate> observers = new HashSet<UserNotificationDelegate>();

        public string ServiceName => "UserNotificationService";

        public void AddObserver(UserNotificationDelegate notificationDelegate)
        {
            // Null delegates are ignored rather than stored.
            if (notificationDelegate == null)
            {
                return;
            }

            lock (observers)
            {
                observers.Add(notificationDelegate);
            }
        }

        public void Post(IUserNotification notification)
        {
            lock (observers)
            {
                // Callbacks run on the posting thread while the lock is held, in no set order.
                observers.ForEach(x => x(notification));
            }
        }

        public void RemoveObserver(UserNotificationDelegate notificationDelegate)
        {
            if (notificationDelegate == null)
            {
                return;
            }

            lock (observers)
            {
                observers.Remove(notificationDelegate);
            }
        }

        public void ShowStatusToolTip(string title, string message, IImage image)
        {
            Post(new SimpleUserNotification { Title = title, Message = message, Image = image });
        }
    }
}

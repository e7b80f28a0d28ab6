/*
 * Yields one error notification when online backup is supported and its subscription has expired,
 * and none otherwise; View opens the backup subscription view.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredOnlineBackupDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredOnlineBackupDescriptor() : base("ExpiredOnlineBackup", null, null) { }

        public override NotificationInfo[] Refresh()
        {
            if (BackupManager.IsSupported && BackupManager.IsExpired)
            {
                return new NotificationInfo[] {this.CreateNotificationInfo(MsgResources.NotiticationExpiredOnlineBackup, NotificationInfoType.Expired, NotificationInfoLevel.Error,
                    ImageResources.RibbonRDMOBackupSmall)};
            }

            // No notification when backup is unsupported or still active.
            return new NotificationInfo[0];
        }

        public override bool View(NotificationInfo notification)
        {
            // The notification passed in is ignored, since this descriptor produces only one kind.
            ActionService.ViewBackupSubscription();

            return true;
        }
    }
}

/*
 * Shows one information notice with the remaining trial days while the application runs as a
 * trial; the notice can be dismissed, and View opens registration.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationTrialDescriptor : NotificationInfoDescriptor
    {
        public NotificationTrialDescriptor() : base("Trial", null, null)
        {
            
        }

        public override bool CanIgnore => true;

        public override NotificationInfo[] Refresh()
        {
            if (!RegistrationService.IsTrial)
            {
                // Returns null, not an empty array, outside trial mode, so callers of Refresh must
                // allow for null.
                return null;
            }

            var info = this.CreateNotificationInfo(MsgResources.NotiticationUsingTrialVersion, NotificationInfoType.Expired, NotificationInfoLevel.Information,
                            ApplicationService.Descriptor.ApplicationSmall);
            // Days carries the remaining trial period.
            info.Days = RegistrationService.TrialRemainingDays;

            return new[] {info};
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.RegisterVersion();
            return true;
        }
    }
}

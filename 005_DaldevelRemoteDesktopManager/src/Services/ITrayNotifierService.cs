/*
 * Service contract that shows a status tooltip with a title, message and IImage, and shows a trial
 * notice.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrayNotifierService : IService
    {
        void NotifyTrial();

        void ShowStatusToolTip(string title, string message, IImage image);
    }
}

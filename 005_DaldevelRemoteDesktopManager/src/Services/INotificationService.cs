/*
 * Service contract whose only member is a parameterless Refresh call.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface INotificationService : IService
    {
        void Refresh();
    }
}

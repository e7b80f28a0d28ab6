/*
 * Service contract with one call, which takes a QuickConnectParameter and returns a bool.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Services.Managers;

    public interface IQuickConnectService : IService
    {
        bool QuickConnect(QuickConnectParameter parameter);
    }
}

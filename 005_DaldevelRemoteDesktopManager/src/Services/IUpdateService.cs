/*
 * Update checks; the async variant returns void, so callers cannot await it.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUpdateService : IService
    {
        void CheckForUpdateAsync(bool isAutoUpdate , bool silent);
        void CheckForUpdate();
    }
}

/*
 * Forwards update checks to the static UpdateManager, either the plain call or the async one with
 * its auto-update and silent flags passed through.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class UpdateService : IUpdateService
    {
        public string ServiceName => "UpdateService";

        public void CheckForUpdate()
        {
            UpdateManager.CheckForUpdate();
        }

        public void CheckForUpdateAsync(bool isAutoUpdate, bool silent)
        {
            UpdateManager.CheckForUpdateAsync(isAutoUpdate, silent);
        }
    }
}

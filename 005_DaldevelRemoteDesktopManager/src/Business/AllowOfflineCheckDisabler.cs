/*
 * Turns off OfflineManager.AllowOfflineCheck while an instance is alive, and Dispose sets it back
 * to true.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AllowOfflineCheckDisabler : IDisposable
    {
        public AllowOfflineCheckDisabler()
        {
            OfflineManager.AllowOfflineCheck = false;
        }

        public void Dispose()
        {
            // This writes true rather than restoring the earlier value, so in nested scopes the
            // check comes back on when the inner scope ends.
            OfflineManager.AllowOfflineCheck = true;
        }
    }
}

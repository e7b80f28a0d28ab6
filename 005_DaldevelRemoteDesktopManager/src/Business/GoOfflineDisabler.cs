/*
 * Turns off the go-offline prompt from construction until disposal through a shared UI flag,
 * suiting a using block.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoOfflineDisabler : IDisposable
    {
        public GoOfflineDisabler()
        {
            UIService.DisablePromptGoOffline = true;
        }

        public void Dispose()
        {
            UIService.DisablePromptGoOffline = false;
        }
    }
}

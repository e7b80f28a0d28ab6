/*
 * Pairs UIService.BeginUpdate in the constructor with UIService.EndUpdate in Dispose, so a using
 * block brackets a batch of UI changes; checkOnline is passed through to EndUpdate.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class UIBeginUpdate : IDisposable
    {
        private readonly bool checkOnline;

        public UIBeginUpdate() : this(false)
        {
        }

        public UIBeginUpdate(bool checkOnline)
        {
            this.checkOnline = checkOnline;
            UIService.BeginUpdate();      
        }

        public void Dispose()
        {
            UIService.EndUpdate(this.checkOnline);
        }
    }
}

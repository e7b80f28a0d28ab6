/*
 * Provides a disposable type for using blocks; its constructor and Dispose do no work.
 */
using System;

namespace Daldevel.RemoteDesktopManager.AddOn.Controls
{
    public class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
        }

        public void Dispose()
        {
            
        }
    }
}

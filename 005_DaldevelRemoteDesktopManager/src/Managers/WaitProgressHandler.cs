using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Shows the wait progress with the text while it is alive (after the delay, in
    /// milliseconds) and hides it when disposed, so that a using block covers a long operation.
    /// </summary>
    public sealed class WaitProgressHandler : IDisposable
    {
        public WaitProgressHandler(string text, int delay = 0)
        {
            WaitProgressManager.ShowWaitProgress(text, delay);
        }

        public void Dispose()
        {
            WaitProgressManager.HideWaitProgress();
        }
    }
}

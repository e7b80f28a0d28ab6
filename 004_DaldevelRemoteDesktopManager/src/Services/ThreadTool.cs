/*
 * Queues actions onto the GTK main loop, either waiting until they have run or returning at once,
 * and tells whether the current thread has managed id 1.
 */
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ThreadTool : ThreadManager.IThreadTool
    {
        private readonly object invoker = new object();

        public bool IsMain => Thread.CurrentThread.ManagedThreadId == 1;

        public void DoInvokeOnMainThread(System.Action action)
        {
            var ev = new ManualResetEvent(false);
            Gtk.Application.Invoke(delegate
            {
                action();
                ev.Set();
            });

            // Waits until the queued delegate signals after the action returns.
            ev.WaitOne();
        }

        public void DoBeginInvokeOnMainThread(System.Action action)
        {
            Gtk.Application.Invoke(delegate { action(); });
        }
    }
}

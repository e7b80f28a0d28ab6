/*
 * Lets one thread wait out a timeout while other threads hand it actions to run on that thread.
 * Interrupt queues an action, signals the event and blocks until the waiter has run it. WaitOne
 * resets the event, waits, runs all queued actions, then waits again for any time left.
 */
namespace Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    public class InterruptibleResetEvent
    {
        private readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        private readonly Queue<Action> interruptingActions = new Queue<Action>();

        private int timeout;

        public void Interrupt(Action action)
        {
            var interruptResetEvent = new ManualResetEvent(false);
            Action interruptingAction = () =>
            {
                action();
                interruptResetEvent.Set();
            };

            lock (interruptingActions)
            {
                interruptingActions.Enqueue(interruptingAction);
                manualResetEvent.Set();
            }

            interruptResetEvent.WaitOne();
        }

        public void Set()
        {
            manualResetEvent.Set();
        }

        public void WaitOne(int millisecondsTimeout)
        {
            lock (interruptingActions)
            {
                // Pending actions keep the event signaled so they run at once; with no waiter
                // present, Interrupt blocks until the next WaitOne call.
                manualResetEvent.Reset();
                if (interruptingActions.Count > 0)
                {
                    manualResetEvent.Set();
                }
            }

            timeout = millisecondsTimeout;

            var stopwatch = Stopwatch.StartNew();
            manualResetEvent.WaitOne(timeout);
            stopwatch.Stop();
            var remainingTime = timeout - Convert.ToInt32(stopwatch.ElapsedMilliseconds);

            lock (interruptingActions)
            {
                while (interruptingActions.Count > 0)
                {
                    interruptingActions.Dequeue().Invoke();
                }
            }

            // A WaitOne(1000) interrupted at 300 ms runs the action, then waits about 700 ms more;
            // Set likewise ends only one pass. A timeout of -1 leaves a negative remainder, so a
            // single wake ends the call.
            if (remainingTime > 0)
            {
                WaitOne(remainingTime);
            }
        }
    }
}

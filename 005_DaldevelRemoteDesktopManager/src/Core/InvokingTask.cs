/*
 * Runs work on a background task while the calling thread keeps executing actions that the work
 * posts back to it. RunAndWait starts the task and, until it completes, drains the action queue,
 * sleeping 50 ms between polls. InvokeAndWait, called from the background work, queues an action
 * and blocks until that loop has run it, so the posted code runs on the thread that called
 * RunAndWait.
 */
namespace Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public class InvokingTask
    {
        private readonly Queue<Action> actions = new Queue<Action>();

        public void RunAndWait(Action action)
        {
            Task task = Task.Run(action);

            while (!task.IsCompleted)
            {
                // Count is read without the lock, so DequeueAction checks again and may return
                // null.
                while (actions.Count > 0)
                {
                    DequeueAction()?.Invoke();
                }

                Thread.Sleep(50);
            }

            // A faulted task throws an AggregateException from Wait.
            task.Wait();
        }

        private Action DequeueAction()
        {
            lock (actions)
            {
                return actions.Count > 0 ? actions.Dequeue() : null;
            }
        }

        public T RunAndWait<T>(Func<T> function)
        {
            Task<T> task = Task.Run(function);

            while (!task.IsCompleted)
            {
                while (actions.Count > 0)
                {
                    DequeueAction()?.Invoke();
                }

                Thread.Sleep(50);
            }

            // Result throws for a faulted task just as Wait does in the non-generic overload.
            return task.Result;
        }

        public void InvokeAndWait(Action action)
        {
            ManualResetEvent actionCompleted = new ManualResetEvent(false);
            lock (actions)
            {
                actions.Enqueue(() =>
                {
                    try
                    {
                        // The finally signals completion even when the action throws; the
                        // exception then surfaces from RunAndWait on the pumping thread.
                        action?.Invoke();
                    }
                    finally
                    {
                        actionCompleted.Set();
                    }
                });
            }
            actionCompleted.WaitOne();
        }

        public T InvokeAndWait<T>(Func<T> function)
        {
            T result = default(T);
            ManualResetEvent actionCompleted = new ManualResetEvent(false);
            lock (actions)
            {
                actions.Enqueue(() =>
                {
                    try
                    {
                        // If the function throws, the waiting caller receives default(T) while the
                        // exception goes to the pumping thread.
                        result = function.Invoke();
                    }
                    finally
                    {
                        actionCompleted.Set();
                    }
                });
            }
            actionCompleted.WaitOne();
            return result;
        }
    }
}

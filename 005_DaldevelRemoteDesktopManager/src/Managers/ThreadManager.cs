/*
 * Routes work between background threads and the UI's main thread. Main-thread detection and
 * marshalling go through an IThreadTool, which RegisterTool must set before IsMainThread, Invoke,
 * BeginInvoke or a Push flush runs, since each reads threadTool without a null check. Invoke and
 * BeginInvoke either run the action inline or marshal it through the private InvokeOnMainThread
 * and BeginInvokeOnMainThread wrappers, which log exceptions or carry them back to be rethrown.
 * Execute and ExecuteInBackground queue work on the thread pool and log failures. Push batches
 * actions in a shared list and flushes them together on the main thread once one timer sees a
 * quiet period.
 */
using System;

using System.Threading.Tasks;
using n = Daldevel.RemoteDesktopManager.Managers;
using System.Threading;
using System.Collections.Generic;
using System.Timers;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ThreadManager
    {
        /// <summary>
        /// Platform hook: IsMain reports whether the calling thread is the main thread,
        /// DoInvokeOnMainThread runs an action there, and DoBeginInvokeOnMainThread posts one
        /// there. Whether each call waits for the action is up to the implementation.
        /// </summary>
        public interface IThreadTool
        {
            bool IsMain { get; }

            void DoInvokeOnMainThread(Action action);

            void DoBeginInvokeOnMainThread(Action action);
        }

        /// <summary>
        /// One timer shared by all Push calls. It fires once per quiet period because the Elapsed
        /// handler stops it.
        /// </summary>
        private static readonly System.Timers.Timer pushTimer;
        /// <summary>
        /// Actions waiting for the next flush, in the order they were pushed.
        /// </summary>
        private static readonly List<System.Action> pushActions;

        
        private static ThreadManager.IThreadTool threadTool;

        static ThreadManager()
        {
            pushTimer = new System.Timers.Timer();
            pushActions = new List<Action>();
            InitTimer();
        }

        private static void InitTimer()
        {
            pushTimer.Elapsed += pushTimer_Elapsed;
            // Starting interval only; every Push overwrites it with its own delay.
            pushTimer.Interval = 100;
        }

        /// <summary>
        /// Runs on a thread-pool thread, as System.Timers.Timer does when no synchronizing object
        /// is set. The handler stops the auto-resetting timer first so it does not fire again, then
        /// moves the batch to the main thread through Invoke.
        /// </summary>
        private static void pushTimer_Elapsed(object sender, EventArgs e)
        {
            pushTimer.Stop();


            Invoke(delegate
            {

                // The list is copied and cleared on the main thread. Actions pushed while this
                // batch runs go into the emptied list and wait for the next timer run instead of
                // joining this one.
                var actions = pushActions.ToArray();
                pushActions.Clear();
                foreach (var action in actions)
                {
                    action();
                }

            }, false, false);
        }

        /// <summary>
        /// async void: an exception from task is logged here, and completed is still called.
        /// ConfigureAwait(true) resumes completed on the captured context, the UI thread when
        /// called from there.
        /// </summary>
        public static async void Execute(System.Action task, System.Action completed)
        {
            try
            {
                await Task.Run(task).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
            }
            completed();
        }

        /// <summary>
        /// Fire-and-forget on the thread pool with no completion callback. A failure is written
        /// with LogDebug, not LogSilentError as in the other overload.
        /// </summary>
        public static void Execute(System.Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex,false,true);
                }
            });
        }

        /// <summary>
        /// Same as Execute(action) but with the WaitCallback signature. The queued lambda passes on
        /// its own state, which is null because no state object is given to QueueUserWorkItem.
        /// </summary>
        public static void ExecuteInBackground(WaitCallback callback)
        {
           

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex, true);
                }
            });
        }

        

        /// <summary>
        /// Debounce: each call appends the action and restarts the timer with the given delay, so a
        /// burst of calls flushes once after the last call. Example: Push(a) at 0 ms and Push(b) at
        /// 50 ms with the default 100 restart the wait, and a then b run together on the main
        /// thread at about 150 ms. The last delay given applies to the whole batch.
        /// </summary>
        public static void Push(System.Action action, int delay = 100)
        {
            pushActions.Add(action);
            pushTimer.Stop();
            pushTimer.Interval = delay;
            pushTimer.Start();
        }

        /// <summary>
        /// Gives the same value as IsMainThread.
        /// </summary>
        public static bool CanPromptFromCurrentThread
        {
            get
            {
                return n.ThreadManager.IsMainThread;
            }
        }

        public static bool IsMainThread
        {
            get
            {
                return threadTool.IsMain;
            }
        }

        /// <summary>
        /// Posting counterpart of Invoke; a null action is ignored.
        /// </summary>
        public static void BeginInvoke(System.Action action, bool force = false, bool propagateException  = false)
        {
            if (action == null)
            {
                return;
            }



            // Already on the main thread: the action is still posted to the main thread, so it
            // runs there after the current work. force skips this branch and always posts to the
            // main thread.
            if (threadTool.IsMain && !force)
            {
                try
                {
                    BeginInvokeOnMainThread(action);
                }
                catch (Exception e)
                {
                    if (propagateException)
                    {
                        throw;
                    }
                    else
                    {
                        LogManager.LogSilentError(e, true);
                    }
                }
            }
            else
            {
                // This is set only if the wrapper runs before DoBeginInvokeOnMainThread returns.
                // If the tool defers the action, the check below finds it still null and nothing
                // is rethrown.
                Exception propagatedException = null;
                BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        if (propagateException)
                        {
                            propagatedException = e;
                        }
                        else
                        {
                            LogManager.LogSilentError(e, true);
                        }
                    }
                }, propagateException);

                if (propagateException && propagatedException != null)
                {
                    throw propagatedException;
                }
            }
        }

        /// <summary>
        /// Runs the action on the main thread: inline when already there, or through the tool when
        /// called elsewhere or when force is set. With propagateException the action's exception
        /// reaches the caller; otherwise it is logged and swallowed.
        /// </summary>
        public static void Invoke(System.Action action, bool force = false, bool propagateException = false)
        {
            if (action == null)
            {
                return;
            }

            if (threadTool.IsMain && !force)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (propagateException)
                    {
                        // throw keeps the original stack trace on the inline path.
                        throw;
                    }
                    else
                    {
                        LogManager.LogSilentError(e, true);
                    }
                }
            }
            else
            {
                Exception propagatedException = null;
                // The inner try/catch catches every exception from the action, so the wrapper in
                // InvokeOnMainThread never sees one. Propagation depends on propagatedException
                // here.
                InvokeOnMainThread(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        if (propagateException)
                        {
                            propagatedException = e;
                        }
                        else
                        {
                            LogManager.LogSilentError(e, true);
                        }
                    }
                }, propagateException);

                if (propagateException && propagatedException != null)
                {
                    // Rethrown on the calling thread after InvokeOnMainThread returns. The
                    // variable holds the exception only if the tool ran the delegate before
                    // returning.
                    throw propagatedException;
                }
            }
        }

        /// <summary>
        /// result keeps default(T) when the action throws and the exception is logged, or when
        /// Invoke returns before the delegate has run. For example, a throwing Func&lt;int&gt; with
        /// propagateException false yields 0.
        /// </summary>
        public static T InvokeAndReturn<T>(Func<T> action, bool force = false, bool propagateException = false)
        {
            T result = default(T);

            ThreadManager.Invoke(delegate
            {
                result = action();
            }, force, propagateException);

            return result;
        }

        /// <summary>
        /// Replaces any earlier tool; every later main-thread check uses the new one.
        /// </summary>
        public static void RegisterTool(ThreadManager.IThreadTool tool)
        {
            ThreadManager.threadTool = tool;
        }

        /// <summary>
        /// Used by the non-inline path of Invoke. It logs or captures exceptions around the action
        /// and rethrows a captured one after DoInvokeOnMainThread returns.
        /// </summary>
        private static void InvokeOnMainThread(System.Action action, bool propagateException = false)
        {
            Exception propagatedException = null;
            threadTool.DoInvokeOnMainThread(delegate
            {
                try
                {
                    action();
                }
                catch(Exception e)
                {
                    if (propagateException)
                    {
                        propagatedException = e;
                    }
                    else
                    {
                        LogManager.LogSilentError(e, true);
                    }
                }
            });

            if (propagateException && propagatedException != null)
            {
                throw propagatedException;
            }
        }

        /// <summary>
        /// Same pattern as InvokeOnMainThread, built on DoBeginInvokeOnMainThread.
        /// </summary>
        private static void BeginInvokeOnMainThread(System.Action action, bool propagateException = false)
        {
            Exception propagatedException = null;
            threadTool.DoBeginInvokeOnMainThread(delegate
            {
                try
                {
                    action();
                }
                catch(Exception e)
                {
                    if (propagateException)
                    {
                        propagatedException = e;
                    }
                    else
                    {
                        LogManager.LogSilentError(e, true);
                    }
                }
            });

            if (propagateException && propagatedException != null)
            {
                throw propagatedException;
            }
        }
    }
}

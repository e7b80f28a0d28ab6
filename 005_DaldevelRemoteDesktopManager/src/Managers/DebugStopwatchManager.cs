using System;
using System.Collections.Generic;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Makes the stopwatches that time the steps of loading and saving, nests their messages by
    /// depth and writes their times to the debug log when the profiler level asks for them.
    /// </summary>
    public static class DebugStopwatchManager
    {
        [ThreadStatic]
        private static int depth;

        private static readonly HashSet<int> SuspendedThreads = new HashSet<int>();

        /// <summary>
        /// Whether the profiler is on, so that steps are timed and written to the log.
        /// </summary>
        public static bool IsProfilingEnabled => ProfileManager.IsEnabled;

        public static string AppendThreadId(string message)
        {
            return "[" + Thread.CurrentThread.ManagedThreadId + "] " + message;
        }

        /// <summary>
        /// A running stopwatch for a step; active ones are always logged, the others when the
        /// profiler is on for their level.
        /// </summary>
        public static DebugStopwatch Create(string name, bool active = false, ProfilerLevel level = ProfilerLevel.Default)
        {
            var stopwatch = new DebugStopwatch(name, null, active, level, depth++);
            stopwatch.Run();
            return stopwatch;
        }

        /// <summary>
        /// A stopwatch for a part of the step timed by parent; it runs only from Run on when not
        /// active, and it is logged with its parent when report is set.
        /// </summary>
        public static DebugStopwatch Create(string name, DebugStopwatch parent, bool active = true, bool report = true)
        {
            var stopwatch = new DebugStopwatch(name, parent, report, parent?.Level ?? ProfilerLevel.Default, (parent?.Depth ?? depth) + 1);
            if (active)
            {
                stopwatch.Run();
            }

            return stopwatch;
        }

        public static string IndentMessage(string format, params object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            return new string(' ', depth * 2) + message;
        }

        public static void Resume()
        {
            Resume(Thread.CurrentThread);
        }

        public static void Resume(Thread thread)
        {
            lock (SuspendedThreads)
            {
                SuspendedThreads.Remove(thread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Stops logging the stopwatches of a thread until Resume.
        /// </summary>
        public static void Suspend()
        {
            Suspend(Thread.CurrentThread);
        }

        public static void Suspend(Thread thread)
        {
            lock (SuspendedThreads)
            {
                SuspendedThreads.Add(thread.ManagedThreadId);
            }
        }

        internal static void Release(DebugStopwatch stopwatch)
        {
            if (stopwatch.Parent == null && depth > 0)
            {
                depth--;
            }

            bool suspended;
            lock (SuspendedThreads)
            {
                suspended = SuspendedThreads.Contains(Thread.CurrentThread.ManagedThreadId);
            }

            if (suspended || !(stopwatch.Report || ProfileManager.IsProfilerLevel(stopwatch.Level)))
            {
                return;
            }

            var message = new string(' ', stopwatch.Depth * 2) + stopwatch.Name + ": " + (long)stopwatch.Elapsed.TotalMilliseconds + " ms" + (stopwatch.Count > 0 ? " (" + stopwatch.Count + ")" : string.Empty);
            LogManager.LogDebug(message, DebugLevel.Profiler);
        }
    }
}

using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Times one step for the debug log: it runs and pauses as the step does, and on Dispose writes
    /// the time spent (and the count of items, when one was given) to the log.
    /// </summary>
    public class DebugStopwatch : IDisposable
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        private bool disposed;

        internal DebugStopwatch(string name, DebugStopwatch parent, bool report, ProfilerLevel level, int depth)
        {
            Name = name;
            Parent = parent;
            Report = report;
            Level = level;
            Depth = depth;
        }

        /// <summary>
        /// How many items the step handled, when it tells.
        /// </summary>
        public int Count { get; set; }

        public int Depth { get; private set; }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        public ProfilerLevel Level { get; private set; }

        public string Name { get; private set; }

        public DebugStopwatch Parent { get; private set; }

        public bool Report { get; private set; }

        /// <summary>
        /// Counts the time from now on. The runs of a step that is timed in pieces add up.
        /// </summary>
        public void Run(bool restart = false)
        {
            if (restart)
            {
                stopwatch.Reset();
            }

            stopwatch.Start();
        }

        public void Pause()
        {
            stopwatch.Stop();
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            stopwatch.Stop();
            DebugStopwatchManager.Release(this);
        }
    }
}

using System;
using System.Diagnostics;

namespace Daldevel.NativeSessions
{

    /// <summary>
    /// Simple class to wrap a process execution.
    /// </summary>
    public class ProcessTask : IDisposable
    {
        #region Readonly field
        private readonly string arguments;
        private readonly string filename;
        #endregion

        #region Fields
        private int procId;

        private Process process;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the proc with a give filename.
        /// </summary>
        /// <param name="filename">The name of the file holding the code to execute.</param>
        /// <param name="arguments">The arguments to pass to the command.</param>
        public ProcessTask(string filename, string arguments = null)
        {
            this.filename = filename;
            this.arguments = arguments ?? string.Empty;
        }
        #endregion

        #region Events
        /// <summary>When the process finishes execution you will receive this event.</summary>
        public event EventHandler Exited;

        #endregion

        #region Properties
        /// <summary>Check if the process is currently running.</summary>
        /// <value>Property holds true if the process is running; else false.</value>
        public bool Running
        {
            // Null until Start succeeds; HasExited turns true once the child ends, including after
            // Kill.
            get { return process != null && !process.HasExited; }
        }

        #endregion

        #region Methods
        /// <summary>Start the process.</summary>
        public void Start()
        {
            // Process.Start may return null, and then the process stays null and Running stays
            // false.
            process = Process.Start(new ProcessStartInfo(filename, arguments));

            if (process != null)
            {
                // Without EnableRaisingEvents the Exited event is never raised.
                process.EnableRaisingEvents = true;
                // Adds the handlers subscribed at this moment; handlers added to Exited after
                // Start are not forwarded.
                process.Exited += Exited;
                procId = process.Id;
            }
        }

        /// <summary>Stop the process.</summary>
        public void Stop()
        {
            if (Running)
                process.Kill();
        }

        public void Dispose()
        {
            // Kills a running child before releasing the handle so Dispose never leaves it
            // orphaned.
            Stop();

            if (process != null)
            {
                process.Dispose();
                process = null;
            }
        }

        #endregion
    }
}

using System;
using System.IO;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Simple class to execute an external process and maintain the connection state.
    /// </summary>
    internal class ExternalProcess
    {
        #region Members

        /// <summary>
        /// Raised with the ExternalProcess as sender and empty args, both when the process exits
        /// and when the RDP server reports a disconnection or error.
        /// </summary>
        internal delegate void ConnectionStatusChangeCallback(object sender, EventArgs e);

        /// <summary>
        /// External process object.
        /// </summary>
        private ProcessTask externalProcess;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize class
        /// </summary>
        /// <param name="executablePath">Full path to executable.</param>
        public ExternalProcess(string executablePath)
        {
            this.ExecutablePath = executablePath;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Is the external process opened.
        /// </summary>
        public bool Connected
        {
            get { return externalProcess != null && externalProcess.Running; }
        }

        /// <summary>
        /// Sets the callback for the connected status change.
        /// </summary>
        public ConnectionStatusChangeCallback OnConnectionStatusChanged { get; set; }

        /// <summary>
        /// Full path to executable
        /// </summary>
        public string ExecutablePath { get; private set; }

        #endregion

        #region Methods
        /// <summary>
        /// Start the external process.
        /// </summary>
        /// <param name="args">Arguments that will be sent to the executable.</param>
        /// <returns>True if external process is started correctly, false if not.</returns>
        public bool Start(string args)
        {
            // A missing executable throws instead of returning false, so callers see a bad path
            // apart from a failed start.
            if (!File.Exists(ExecutablePath))
                throw new ArgumentException(string.Format("External process {0} not found", ExecutablePath));

            // Each call replaces the previous ProcessTask without stopping or disposing it.
            externalProcess = new ProcessTask(ExecutablePath, args);
            // Subscribed before Start so an exit right after launch still reaches OnExited.
            externalProcess.Exited += OnExited;

            try
            {
                externalProcess.Start();
            }
            catch
            {
                // Any launch failure, such as permissions or a bad format, is reported as false
                // rather than thrown.
                return false;
            }

            // Can be false even after a clean start if the process has already exited.
            return Connected;
        }

        /// <summary>
        /// Stop external process.
        /// </summary>
        public void Stop()
        {
            if(Connected)
                externalProcess.Stop();
        }

        /// <summary>
        /// Call when external process switching to exited state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnExited(object sender, EventArgs args)
        {
            // Unsubscribing makes the status callback fire at most once per process from this
            // handler.
            externalProcess.Exited -= OnExited;
            OnConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}

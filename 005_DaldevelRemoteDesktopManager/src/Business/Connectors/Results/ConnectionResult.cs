using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// A session that was opened: the entry, how it was opened and, for a session run by an outside
    /// program, that program's process. It is watched until it is closed.
    /// </summary>
    public class ConnectionResult
    {
        private bool closed;

        public ConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode openConnectionMode, Process process)
        {
            ID = Guid.NewGuid();
            ConnectionType = connectionType;
            Connection = connection;
            ConnectionSubType = connection?.ConnectionSubType;
            OriginalConnectionID = connection?.ID.ToString();
            DataSourceID = ConnectionManager.DataSourceID;
            OpenConnectionMode = openConnectionMode;
            Process = process;
        }

        /// <summary>
        /// The seconds the session was in use, when the session reports it.
        /// </summary>
        public int? ActiveTime { get; set; }

        /// <summary>
        /// Set when the opening was given up before the session was shown.
        /// </summary>
        public bool CancelOpenConnection { get; protected set; }

        public Connection Connection { get; private set; }

        public string ConnectionSubType { get; private set; }

        public ConnectionType ConnectionType { get; private set; }

        public string DataSourceID { get; private set; }

        public bool HasCloseComment { get; set; }

        public bool HasSessionRecording { get; set; }

        public Guid? ID { get; private set; }

        public virtual bool IsClosed
        {
            get { return closed || Process != null && Process.Id != SystemManager.Process.Id && Process.HasExited; }
            set { closed = value; }
        }

        public virtual bool IsOpenedEmbedded
        {
            get { return false; }
        }

        public OpenConnectionMode OpenConnectionMode { get; private set; }

        public string OriginalConnectionID { get; private set; }

        public Process Process { get; private set; }

        /// <summary>
        /// Runs once the session is open: the entry's type does what it needs after a connection.
        /// A session shown in the application reports this from its view once it is connected.
        /// </summary>
        public void AfterConnect()
        {
            if (!IsOpenedEmbedded)
            {
                ConnectionTypeManager.AfterConnect(Connection);
            }
        }

        public void Close()
        {
            if (IsClosed)
            {
                return;
            }

            DoClose();
            IsClosed = true;
        }

        /// <summary>
        /// The window of an outside program is not raised from here; the sessions shown in the
        /// application override this.
        /// </summary>
        public virtual void Focus()
        {
        }

        /// <summary>
        /// Ends the outside program that runs the session (never this application itself).
        /// </summary>
        protected virtual void DoClose()
        {
            if (Process == null || Process.Id == SystemManager.Process.Id || Process.HasExited)
            {
                return;
            }

            if (!Process.CloseMainWindow() || !Process.WaitForExit(1000))
            {
                Process.Kill();
            }
        }

        /// <summary>
        /// Tells the entry's type that the session closed.
        /// </summary>
        protected void NotifyAfterClose()
        {
            ConnectionTypeManager.AfterClose(this);
        }
    }
}

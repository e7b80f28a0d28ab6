/*
 * Carries the data for the close of a connection session and converts it to and from other forms.
 * The constructor stamps the end times when the object is created. FromJumpMessageLogInformation
 * rebuilds an entry from a jump message and looks up the open connection through
 * OpenedConnectionService. ToEntity produces an UpdateLogEntryEntity that carries ResultID and the
 * close details. ToJumpMessageLogInformation produces a jump message tagged
 * JumpLogType.ClosedInfo.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogConnectionClosedInfo : LogConnectionInfo
    {
        #region ctor

        /// <summary>
        /// The comment argument becomes ClosePrompt, not the inherited Comment property. End times
        /// are set to now in local and UTC. A caller that knows the real end time overwrites them,
        /// as FromJumpMessageLogInformation does.
        /// </summary>
        public LogConnectionClosedInfo(string resultId, string dataSourceId, string repositoryId, Connection connection,
            string comment, bool hasSessionRecording = false, int? activeTime = null) : base(connection, dataSourceId, repositoryId)
        {
            this.ResultID = resultId;
            this.ClosePrompt = comment;
            this.ActiveTime = activeTime;

            this.EndDateTime = System.DateTime.Now;
            this.EndDateTimeUtc = System.DateTime.UtcNow;
            this.HasSessionRecording = hasSessionRecording;
        }

        #endregion

        #region Prop

        public int? ActiveTime
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor sets CloseMode, so it keeps the enum's default value unless it is
        /// assigned. ToEntity sends it as an int.
        /// </summary>
        public LogConnectionClosedMode CloseMode
        {
            get;
            set;
        }

        public string ClosePrompt
        {
            get;
            private set;
        }

        public bool HasSessionRecording
        {
            get;
            set;
        }

        public string ResultID
        {
            get;
            private set;
        }

        #endregion

        #region Method

        public static LogConnectionClosedInfo FromJumpMessageLogInformation(Business.JumpMessage.LogInformation logInformation)
        {
            if (logInformation == null)
            {
                return null;
            }
            // If the connection is no longer tracked, or its watcher has no result, connection
            // stays null. The entry is still built, and ConnectionID then reads as empty.
            var connectionWatcher = OpenedConnectionService.Find(logInformation.ConnectionID);

            Connection connection = null;

            if (connectionWatcher != null && connectionWatcher.ConnectionResult != null)
            {
               connection = connectionWatcher.ConnectionResult.Connection;
            }

            // HasSessionRecording is passed as false on this path.
            var output = new LogConnectionClosedInfo(logInformation.ResultID, logInformation.DataSourceID, logInformation.RepositoryID, connection, logInformation.ClosePrompt, false, logInformation.ActiveTime);
            
            // The message's timestamps replace the constructor's stamps only when they are
            // present; otherwise the time of this call remains.
            if (logInformation.EndDateTime.HasValue)
            {
                output.EndDateTime = logInformation.EndDateTime.Value;
            }

            if (logInformation.EndDateTimeUtc.HasValue)
            {
                output.EndDateTimeUtc = logInformation.EndDateTimeUtc.Value;
            }

            return output;
        }

        public UpdateLogEntryEntity ToEntity()
        {
            // Uses the current time only if EndDateTime has been cleared to null after
            // construction.
            var endDateTime = System.DateTime.Now;
            if (this.EndDateTime.HasValue)
            {
                endDateTime = this.EndDateTime.Value;
            }

            var output = new UpdateLogEntryEntity
            {
                ResultID = this.ResultID,
                UserName = this.Connection?.HostUserName,
                DateTime = endDateTime,
                ActiveTime = this.ActiveTime,
                CloseMode = (int)this.CloseMode,
                ClosePrompt = this.ClosePrompt,
                HasSessionRecording = this.HasSessionRecording,
            };

            return output;
        }


        public Daldevel.RemoteDesktopManager.Business.JumpMessage.LogInformation ToJumpMessageLogInformation()
        {
            var connection = this.Connection;
            // With a null connection, ConnectionID and ParentConnectionID both become Guid.Empty,
            // and DataSourceID and RepositoryID become null.
            var parentConnectionID = (connection != null && connection.JumpCommand.ParentConnection != null) ? connection.JumpCommand.ParentConnection.ID : Guid.Empty;

            var connectionId = connection?.ID ?? Guid.Empty;

            var output = new JumpMessage.LogInformation
            {
                ConnectionID = connectionId,
                DataSourceID = connection?.JumpCommand.DataSourceID,
                RepositoryID = connection?.RepositoryID,
                ParentConnectionID = parentConnectionID,
                ResultID = this.ResultID,

                ClosePrompt = this.ClosePrompt,
                ActiveTime = this.ActiveTime,
                EndDateTime = this.EndDateTime,
                EndDateTimeUtc = this.EndDateTimeUtc,

                JumpLogType = JumpLogType.ClosedInfo,
            };

            return output;
        }
        #endregion
    }
}

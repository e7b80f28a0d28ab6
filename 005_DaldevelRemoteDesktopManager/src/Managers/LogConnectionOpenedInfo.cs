/*
 * Carries the data for the opening of a connection session and converts it to and from the jump
 * message form. FromJumpMessageLogInformation finds the connection through
 * OpenedConnectionService, copies times, flags and texts, and turns the text ResultID into a Guid.
 * ToJumpMessageLogInformation reverses this and tags the message with JumpLogType.OpenedInfo.
 * ResultID is text on the message side and a nullable Guid here.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Newtonsoft.Json;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionOpenedInfo : LogConnectionInfo
	{
		#region ctor

		/// <summary>
		/// ConnectionLogMessage starts as ConnectionOpened, and its public setter lets callers
		/// reassign it afterwards.
		/// </summary>
		public LogConnectionOpenedInfo(Connection connection, string dataSourceId, string repositoryId, string message,
				string connectionUserName, Guid? resultId, string credentialConnectionID = "") : 
				base(connection, dataSourceId, repositoryId)
		{
			this.CredentialConnectionID = credentialConnectionID;
			this.ResultID = resultId;
			this.ConnectionUserName = connectionUserName;
			this.Message = FormatMessage(message, connection);
            ConnectionLogMessage = ConnectionLogMessage.ConnectionOpened;
        }
        #endregion

        #region Prop

        public ConnectionLogMessage ConnectionLogMessage
        {
            get; set;
        }

		public string ConnectionUserName
		{
			get; set;
		}

		public string CredentialConnectionID
		{
			get; set;
		}

		public bool IsEmbedded
		{
			get; set;
		}

		
        public OpenConnectionMode OpenConnectionMode
		{
			get; set;
		}

		public Guid? ResultID
		{
			get; private set; 
		}

		public bool SupportClose
		{
			get; set;
		}
        #endregion

		#region  Method

		public static LogConnectionOpenedInfo FromJumpMessageLogInformation(JumpMessage.LogInformation logInformation)
		{
			if (logInformation == null)
			{
                return null;
			}

            var connectionWatcher = OpenedConnectionService.Find(logInformation.ConnectionID);

            Connection connection = null;

            // A missing watcher or result leaves connection null. In that case connectionUserName
            // stays empty and ConnectionID reads as empty.
            if (connectionWatcher != null && connectionWatcher.ConnectionResult != null)
            {
                connection = connectionWatcher.ConnectionResult.Connection;
            }

            var connectionUserName = string.Empty;

			if (connection != null)
			{
				connectionUserName = connection.HostUserName;
			}

            // A null or empty ResultID becomes a null Guid. Any other text goes to the Guid
            // constructor, which throws FormatException if the text is not a valid GUID.
            // CredentialConnectionID is passed as empty.
            var output = new LogConnectionOpenedInfo(connection, logInformation.DataSourceID, logInformation.RepositoryID, logInformation.Message, connectionUserName, string.IsNullOrEmpty(logInformation.ResultID) ? null : new Guid(logInformation.ResultID), "" )
				{
					Comment = logInformation.Comment,
					EndDateTime = logInformation.EndDateTime,

					EndDateTimeUtc = logInformation.EndDateTimeUtc,

					IsEmbedded = logInformation.IsEmbedded,

					OpenConnectionMode = logInformation.OpenConnectionMode,

					Prompt = logInformation.Prompt,

					SupportClose = logInformation.SupportClose
				};

			// The start times from the message replace the constructor's current-time stamps only
			// when the message supplies them.
			if (logInformation.StartDateTime.HasValue)
			{
				output.StartDateTime = logInformation.StartDateTime.Value;
			}

			if (logInformation.StartDateTimeUtc.HasValue)
			{
				output.StartDateTimeUtc = logInformation.StartDateTimeUtc.Value; 
			}

			return output;
		}

		public JumpMessage.LogInformation ToJumpMessageLogInformation()
		{
			var connection = this.Connection;
			// Without a connection, both IDs become Guid.Empty, and the data source and repository
			// IDs become null.
			var parentConnectionId = (connection != null && connection.JumpCommand.ParentConnection != null) ? connection.JumpCommand.ParentConnection.ID : Guid.Empty;
			var connectionId = connection != null ? connection.ID : Guid.Empty;

            // A ResultID that is null or Guid.Empty is sent as null, so reading the message back
            // gives a null ResultID in either case.
            var output = new JumpMessage.LogInformation
            {
                ConnectionID = connectionId,
                ParentConnectionID = parentConnectionId,
                DataSourceID = connection?.JumpCommand.DataSourceID,
                RepositoryID = connection?.RepositoryID,

                Comment = Comment,
                EndDateTime = EndDateTime,
                StartDateTime = StartDateTime,
                StartDateTimeUtc = StartDateTimeUtc,
                EndDateTimeUtc = EndDateTimeUtc,

                IsEmbedded = IsEmbedded,

                Message = Message,

                OpenConnectionMode = OpenConnectionMode,

                Prompt = Prompt,

                ResultID = ResultID == null || ResultID == Guid.Empty ? null : ResultID.ToString(),

                SupportClose = SupportClose,

                JumpLogType = JumpLogType.OpenedInfo,
            };
            return output;
        }
        #endregion
    }
}

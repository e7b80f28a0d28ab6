/*
 * Base class for audit entries tied to a connection. It adds the Connection reference and a string
 * ConnectionID derived from it, and its message constructor passes the text through FormatMessage.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionInfo : LogAuditInfo
	{
		#region ctor

		public LogConnectionInfo(Connection connection, string dataSourceId, string repositoryId) : base(dataSourceId, repositoryId)
		{
			this.Connection = connection;
		}

		public LogConnectionInfo(Connection connection, string dataSourceId, string repositoryId, string message) : this(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(message, connection);
		}
		#endregion

		#region Prop
		public Connection Connection
		{
			get; private set;
		}

		public string ConnectionID
		{
			// Returns an empty string when no connection was given; otherwise it returns the
			// connection's ID as text.
			get { return this.Connection == null ? string.Empty : this.Connection.ID.ToString(); }
		}
		#endregion
	}
}

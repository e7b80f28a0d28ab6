/*
 * Logs an attachment change as an edit entry. The edit message set by the base constructor is
 * replaced with the caller's text, which FormatMessage suffixes for private connections.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionAttachmentUpdatedInfo : LogConnectionEditedInfo
	{
		#region ctor

		public LogConnectionAttachmentUpdatedInfo(Connection connection, string dataSourceId, string repositoryId, string message) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(message, connection);
		}
		#endregion
	}
}

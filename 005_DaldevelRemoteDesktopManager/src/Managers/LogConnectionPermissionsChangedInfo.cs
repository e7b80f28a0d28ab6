/*
 * Logs a permissions change as an edit entry. The inherited edit message is overwritten with the
 * permission-changed text, which FormatMessage suffixes for private connections.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionPermissionsChangedInfo : LogConnectionEditedInfo
	{
		#region ctor

		public LogConnectionPermissionsChangedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_PermissionChanged, connection); 
		}
		#endregion
	}
}

/*
 * Records a connection edit with the edit resource text. Several entry types derive from this
 * class and overwrite Message after this constructor runs.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionEditedInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionEditedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_EditConnection, connection);
		}
		#endregion
	}
}

/*
 * Records a connection deletion, with the resource text passed through FormatMessage. The
 * shortcut-deletion entry derives from this class and replaces the message built here.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionDeletedInfo : LogConnectionInfo
    {
		#region ctor

		public LogConnectionDeletedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_DeleteConnection, connection);
		}
		#endregion
	}
}

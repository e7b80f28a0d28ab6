/*
 * Records that a connection's password history was cleared. The resource text goes through
 * FormatMessage, which marks private connections with the private-connection note.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionPasswordHistoryClearedInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionPasswordHistoryClearedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_PasswordHistoryCleared, connection);
		}
		#endregion
	}
}

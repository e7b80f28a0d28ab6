/*
 * Records a check-in of a connection with the check-in resource text. FormatMessage appends the
 * private-connection note when the connection is non-null and private.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionCheckedInInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionCheckedInInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_Checkin, connection);
		}
		#endregion
	}
}

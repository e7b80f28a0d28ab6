/*
 * Records a check-out of a connection with the check-out resource text. FormatMessage marks the
 * message as private when the connection is private.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionCheckedOutInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionCheckedOutInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_Checkout, connection);
		}
		#endregion
	}
}

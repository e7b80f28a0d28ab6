/*
 * Records a VPN open for a connection with a fixed resource message that gets no
 * private-connection suffix. The end times stay null.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogVPNOpenedInfo : LogConnectionInfo
	{
		#region ctor

		public LogVPNOpenedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = BusinessResources.ConnectionLogMessage_OpenVPN;
		}
		#endregion
	}
}

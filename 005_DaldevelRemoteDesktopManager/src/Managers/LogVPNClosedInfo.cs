/*
 * Records a VPN close for a connection. End times are stamped at construction in local and UTC,
 * and the fixed resource message gets no private-connection suffix.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogVPNClosedInfo : LogConnectionInfo
	{
		#region ctor

		public LogVPNClosedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = BusinessResources.ConnectionLogMessage_CloseVPN;

			this.EndDateTime = System.DateTime.Now;
			this.EndDateTimeUtc = System.DateTime.UtcNow;
		}
		#endregion
	}
}

/*
 * Records a password change on a connection, using the password-changed resource text.
 * FormatMessage adds the private-connection suffix for private connections.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionPasswordChangedInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionPasswordChangedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_PasswordChanged, connection); 
		}
		#endregion
	}
}

/*
 * Records that a connection's credentials were sent to a plugin. It uses a fixed resource message
 * that gets no suffix for private connections.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogCredentialsSentToPluginInfo : LogConnectionInfo
	{
		#region ctor

		public LogCredentialsSentToPluginInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{

			this.Message = BusinessResources.LogMessage_CredentialsSentToPlugin;
		}
		#endregion
	}
}

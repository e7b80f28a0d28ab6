/*
 * Records that a connection was copied, using the copied-connection resource text. FormatMessage
 * appends the private note for private connections.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionCopiedInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionCopiedInfo(Daldevel.RemoteDesktopManager.Business.Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_ConnectionCopied, connection);
		}
		#endregion
	}
}

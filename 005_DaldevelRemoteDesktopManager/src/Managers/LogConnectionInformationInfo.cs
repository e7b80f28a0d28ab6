/*
 * Logs information text supplied by the caller about a connection. The text goes through
 * FormatMessage, so private connections get the private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionInformationInfo : LogConnectionInfo
	{
		#region ctor

        public LogConnectionInformationInfo(Connection connection, string dataSourceId, string repositoryId, string message) : base(connection, dataSourceId, repositoryId)
        {
            this.Message = FormatMessage(message, connection);
        }
		#endregion
	}
}

/*
 * Logs an execution entry for a connection with a Message and Comment supplied by the caller. Both
 * are stored as given, without the private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogMacroScriptToolExecutionInfo : LogConnectionInfo
	{
		#region ctor

		public LogMacroScriptToolExecutionInfo(Connection connection, string dataSourceId, string repositoryId, string message, string comment) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = message;
			this.Comment = comment;
		}
		#endregion
	}
}

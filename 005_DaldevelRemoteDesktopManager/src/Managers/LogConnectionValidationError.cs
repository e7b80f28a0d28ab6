/*
 * Logs a validation error for a connection. The caller's error text is stored as Message
 * unchanged, with no private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionValidationError : LogConnectionInfo
    {
		#region ctor

		public LogConnectionValidationError(Connection connection, string dataSourceId, string repositoryId, string errorMessage) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = errorMessage;
		}
		#endregion
	}
}

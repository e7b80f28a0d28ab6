/*
 * Logs a shortcut addition as an added-connection entry. It replaces the base message with the
 * shortcut text and adds no private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionShortcutAddedInfo : LogConnectionAddedInfo
	{
		#region ctor

		public LogConnectionShortcutAddedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = BusinessResources.ConnectionLogMessage_ShortcutAdded;
		}
		#endregion
	}
}

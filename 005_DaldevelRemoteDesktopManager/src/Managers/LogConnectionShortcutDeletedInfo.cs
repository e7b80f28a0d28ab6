/*
 * Logs a shortcut deletion as a deletion entry. It replaces the base message with the shortcut
 * text and skips the private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionShortcutDeletedInfo : LogConnectionDeletedInfo
	{
		#region ctor

		public LogConnectionShortcutDeletedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = BusinessResources.ConnectionLogMessage_ShortcutDeleted;
		}
		#endregion
	}
}

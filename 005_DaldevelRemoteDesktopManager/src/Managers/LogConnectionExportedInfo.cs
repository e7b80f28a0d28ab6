/*
 * Logs an export as an added-connection entry. The message is the export resource text followed by
 * the format name in parentheses, and unlike the base class it gets no private-connection suffix.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionExportedInfo : LogConnectionAddedInfo
	{
		#region ctor

		public LogConnectionExportedInfo(Connection connection, string dataSourceId, string repositoryId, LogConnectionExportedFormat format) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = string.Format("{0} ({1})", BusinessResources.ConnectionLogMessage_ExportedConnection, format);
		}
		#endregion
	}
}

/*
 * Logs free text against a connection. The comment is stored as Message unchanged, without the
 * private-connection suffix that FormatMessage would add.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionCommentInfo : LogConnectionInfo
	{
		#region ctor

		public LogConnectionCommentInfo(Connection connection, string dataSourceId, string repositoryId, string comment) : base(connection, dataSourceId, repositoryId)
		{
			this.Message = comment;
		}
		#endregion
	}
}

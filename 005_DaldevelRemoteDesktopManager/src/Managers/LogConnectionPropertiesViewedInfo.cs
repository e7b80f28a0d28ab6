/*
 * Logs that a connection's properties were viewed. The class derives from the edit entry, so the
 * edit message is built first and then replaced with the viewed text through FormatMessage.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogConnectionPropertiesViewedInfo : LogConnectionEditedInfo
    {
        #region ctor

        public LogConnectionPropertiesViewedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
            this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_ConnectionViewed, connection);
        }
        #endregion
    }
}

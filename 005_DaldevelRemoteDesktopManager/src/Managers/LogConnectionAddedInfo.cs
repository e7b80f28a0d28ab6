/*
 * Records that a connection was added, using the add-connection resource text. FormatMessage
 * appends the private-connection note when the connection is non-null and private.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogConnectionAddedInfo : LogConnectionInfo
    {
        #region ctor

        public LogConnectionAddedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
            this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_AddConnection, connection); 
        }
        #endregion
    }
}

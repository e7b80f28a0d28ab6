/*
 * Connection log entry for an interrupted recording: it passes the connection and IDs to
 * LogConnectionInfo, then sets Message from the RecordingInterrupted resource formatted with the
 * connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogRemoteRecordingInterruptedInfo : LogConnectionInfo
    {

        public LogRemoteRecordingInterruptedInfo(Connection connection, string dataSourceId, string repositoryId) : 
            base(connection, dataSourceId, repositoryId)
        {
            this.Message = this.FormatMessage(BusinessResources.ConnectionLogMessage_RecordingInterrupted, connection);
        }
        
    }
}

/*
 * Writes a local log entry by passing the log type and message straight to the static
 * LocalLogManager.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LocalLogService : ILocalLogService
    {
        public string ServiceName => "LocalLogService";

        public void InsertLog(LocalLogType logType, string logMessage)
        {
            LocalLogManager.InsertLog(logType, logMessage);
        }
    }
}

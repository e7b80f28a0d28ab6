/*
 * Fetches server log entries as LogMessageEntity objects, chosen by a LogServerFilter.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public interface ILogMessageManager
    {
        LogMessageEntity[] GetServerLogs(LogServerFilter filter);
    }
}

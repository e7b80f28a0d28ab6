/*
 * Service contract with one method, which records a message under a LocalLogType.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;

    public interface ILocalLogService : IService
    {
        void InsertLog(LocalLogType logType, string logMessage);
    }
}
